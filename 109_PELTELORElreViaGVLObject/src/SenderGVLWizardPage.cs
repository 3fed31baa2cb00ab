/*
 * Wizard page for sender lists, built in code as five labelled rows. Setting Application fills the
 * task list with the task names of the application's task configurations, and setting
 * NetVarTargetSettings fills the protocol list. NetVarProperties is built from the fields on its
 * first read and then cached. Set Application and NetVarTargetSettings before reading it, because
 * the first read fixes the values. Validate checks the name and the list identifier.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.GVLObject {
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// WizardPage for sender (network variable) lists: the name, the protocol of the target, the
	/// task that sends, the list identifier and the cycle interval.
	/// </summary>
	public class SenderGVLWizardPage : UserControl, IValidateableControl {

		private TextBox _nameTextBox = new TextBox();
		private ComboBox _comboBoxProtocol = new ComboBox();
		private ComboBox _comboBoxTask = new ComboBox();
		private TextBox _textBoxListId = new TextBox();
		private TextBox _textBoxInterval = new TextBox();
		private NetVarProperties _netVarProperties;
		private IApplicationObject2 _application;
		private INetVarTargetSetting2 _netVarTargetSettings;

		public SenderGVLWizardPage() {
			_comboBoxProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			// Defaults shown to the user: list identifier 1, cycle interval T#50MS.
			_textBoxListId.Text = "1";
			_textBoxInterval.Text = "T#50MS";
			AddRow(0, "Name", _nameTextBox);
			AddRow(1, "Protocol", _comboBoxProtocol);
			AddRow(2, "Task", _comboBoxTask);
			AddRow(3, "List identifier", _textBoxListId);
			AddRow(4, "Cycle interval", _textBoxInterval);
			this.Name = "SenderGVLWizardPage";
		}

		private void AddRow(int nRow, string stLabel, Control control) {
			Label label = new Label();
			label.Text = stLabel;
			// Rows are 28 pixels apart, and the label sits 4 pixels lower to line up with the
			// control's text: row 2 puts the label at y 60 and the control at y 56.
			label.SetBounds(0, 4 + nRow * 28, 100, 20);
			control.SetBounds(104, nRow * 28, 220, 20);
			// Anchored on the right too, so the controls widen with the page.
			control.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.Controls.Add(label);
			this.Controls.Add(control);
		}

		/// <summary>
		/// Returns the name control.
		/// </summary>
		public Control ObjectNameControl {
			get { return _nameTextBox; }
		}

		/// <summary>
		/// The application the list is added to: its tasks are offered.
		/// </summary>
		public IApplicationObject2 Application {
			get { return _application; }
			set {
				_application = value;
				// Cleared first so a new application never mixes in old tasks; a null application
				// leaves the list empty.
				_comboBoxTask.Items.Clear();
				if (_application == null || _application.MetaObject == null)
					return;
				foreach (Guid guidSub in _application.MetaObject.SubObjectGuids) {
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_application.MetaObject.ProjectHandle, guidSub);
					// Only task configuration children contribute, and every task of each one is
					// added, so the same name in two configurations appears twice.
					if (!typeof(TaskConfig.ITaskConfigObject).IsAssignableFrom(mos.ObjectType))
						continue;
					TaskConfig.ITaskConfigObject config = (TaskConfig.ITaskConfigObject)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, guidSub).Object;
					foreach (TaskConfig.ITaskObject task in config.Tasks)
						_comboBoxTask.Items.Add(task.Name);
				}
				// The first task is preselected so the task name is not empty by default.
				if (_comboBoxTask.Items.Count > 0)
					_comboBoxTask.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// The target's network variable settings: their protocols are offered.
		/// </summary>
		public INetVarTargetSetting2 NetVarTargetSettings {
			get { return _netVarTargetSettings; }
			set {
				_netVarTargetSettings = value;
				_comboBoxProtocol.Items.Clear();
				// Only settings that implement INetVarTargetSettings supply protocol names; other
				// values are stored but leave the protocol list empty.
				INetVarTargetSettings settings = value as INetVarTargetSettings;
				if (settings == null)
					return;
				foreach (string stProtocol in settings.GetProtocolNames())
					_comboBoxProtocol.Items.Add(stProtocol);
				if (_comboBoxProtocol.Items.Count > 0)
					_comboBoxProtocol.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// The settings of the page as network variable properties; set null to start again from the
		/// page's fields.
		/// </summary>
		public INetVarProperties NetVarProperties {
			get {
				// Built once from the current field values; later edits on the page do not reach
				// the cached object until NetVarProperties is set to null.
				if (_netVarProperties == null) {
					_netVarProperties = new NetVarProperties();
					_netVarProperties.CreateGuids();
					_netVarProperties.ProtocolName = _comboBoxProtocol.Text;
					_netVarProperties.TaskName = _comboBoxTask.Text;
					// Trimmed the same way Validate trims before parsing.
					_netVarProperties.ListIdentifier = _textBoxListId.Text.Trim();
					_netVarProperties.Interval = _textBoxInterval.Text.Trim();
					// Lists made here always transmit cyclically.
					_netVarProperties.TransmitCyclic = true;
				}
				return _netVarProperties;
			}
			// A value that is not NetVarProperties becomes null, so the next read builds a new
			// object from the fields.
			set { _netVarProperties = value as NetVarProperties; }
		}

		#region IValidateableControl implementation

		public bool Validate(ref string stMessage, ref Control failedControl) {
			// The name is checked after trimming and must be an identifier.
			if (!Common.CheckIdentifier(_nameTextBox.Text.Trim())) {
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}
			uint nListId;
			// uint.TryParse fails on empty, negative or too large text, so "-1" and "4294967296"
			// are rejected and "12" passes; protocol, task and interval are not checked.
			if (!uint.TryParse(_textBoxListId.Text.Trim(), out nListId)) {
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ListIdentifierNotNumeric");
				failedControl = _textBoxListId;
				return false;
			}
			return true;
		}
		#endregion
	}
}
