using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.EditorPages
{
	partial class MasterStatusPage
	{
		private IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MasterStatusPage));
			this.address0SlaveRadioButton = new RadioButton();
			this.masterStatusModelBindingSource = new BindingSource(this.components);
			this.autoAddressingEnabledRadioButton = new RadioButton();
			this.configOKRadioButton = new RadioButton();
			this.peripheryFailureRadioButton = new RadioButton();
			this.powerFailureRadioButton = new RadioButton();
			this.groupBox = new GroupBox();
			((ISupportInitialize)(this.masterStatusModelBindingSource)).BeginInit();
			this.groupBox.SuspendLayout();
			this.SuspendLayout();

			this.address0SlaveRadioButton.AutoCheck = false;
			this.address0SlaveRadioButton.DataBindings.Add(new Binding("Checked", this.masterStatusModelBindingSource, "Address0Slave", true));
			resources.ApplyResources(this.address0SlaveRadioButton, "address0SlaveRadioButton");
			this.address0SlaveRadioButton.Name = "address0SlaveRadioButton";

			this.masterStatusModelBindingSource.DataSource = typeof(MasterStatusModel);

			this.autoAddressingEnabledRadioButton.AutoCheck = false;
			this.autoAddressingEnabledRadioButton.DataBindings.Add(new Binding("Checked", this.masterStatusModelBindingSource, "AutoAddressingEnabled", true));
			resources.ApplyResources(this.autoAddressingEnabledRadioButton, "autoAddressingEnabledRadioButton");
			this.autoAddressingEnabledRadioButton.Name = "autoAddressingEnabledRadioButton";

			this.configOKRadioButton.AutoCheck = false;
			this.configOKRadioButton.DataBindings.Add(new Binding("Checked", this.masterStatusModelBindingSource, "ConfigOK", true));
			resources.ApplyResources(this.configOKRadioButton, "configOKRadioButton");
			this.configOKRadioButton.Name = "configOKRadioButton";

			this.peripheryFailureRadioButton.AutoCheck = false;
			this.peripheryFailureRadioButton.DataBindings.Add(new Binding("Checked", this.masterStatusModelBindingSource, "PeripheryFailure", true));
			resources.ApplyResources(this.peripheryFailureRadioButton, "peripheryFailureRadioButton");
			this.peripheryFailureRadioButton.Name = "peripheryFailureRadioButton";

			this.powerFailureRadioButton.AutoCheck = false;
			this.powerFailureRadioButton.DataBindings.Add(new Binding("Checked", this.masterStatusModelBindingSource, "PowerFailure", true));
			resources.ApplyResources(this.powerFailureRadioButton, "powerFailureRadioButton");
			this.powerFailureRadioButton.Name = "powerFailureRadioButton";

			this.groupBox.Controls.Add(this.address0SlaveRadioButton);
			this.groupBox.Controls.Add(this.autoAddressingEnabledRadioButton);
			this.groupBox.Controls.Add(this.configOKRadioButton);
			this.groupBox.Controls.Add(this.peripheryFailureRadioButton);
			this.groupBox.Controls.Add(this.powerFailureRadioButton);
			resources.ApplyResources(this.groupBox, "groupBox");
			this.groupBox.Name = "groupBox";
			this.groupBox.TabStop = false;

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.groupBox);
			this.Name = "MasterStatusPage";
			((ISupportInitialize)(this.masterStatusModelBindingSource)).EndInit();
			this.groupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private BindingSource masterStatusModelBindingSource;
		private RadioButton address0SlaveRadioButton;
		private RadioButton autoAddressingEnabledRadioButton;
		private RadioButton configOKRadioButton;
		private RadioButton peripheryFailureRadioButton;
		private RadioButton powerFailureRadioButton;
		private GroupBox groupBox;
	}
}
