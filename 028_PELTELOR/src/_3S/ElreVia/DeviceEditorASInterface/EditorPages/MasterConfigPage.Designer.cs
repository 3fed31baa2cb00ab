using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.EditorPages
{
	partial class MasterConfigPage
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MasterConfigPage));
			this.EnableAutoAddressingCheckBox = new CheckBox();
			this.moduleNumberPanel = new Panel();
			this.moduleNumberNumericUpDown = new NumericUpDown();
			this.label1 = new Label();
			this.panel2 = new Panel();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.statusPage = new MasterStatusPage();
			this.errorProvider = new ErrorProvider(this.components);
			this.moduleNumberPanel.SuspendLayout();
			((ISupportInitialize)(this.moduleNumberNumericUpDown)).BeginInit();
			this.panel2.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			((ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();

			resources.ApplyResources(this.EnableAutoAddressingCheckBox, "EnableAutoAddressingCheckBox");
			this.EnableAutoAddressingCheckBox.Name = "EnableAutoAddressingCheckBox";
			this.EnableAutoAddressingCheckBox.UseVisualStyleBackColor = true;
			this.EnableAutoAddressingCheckBox.CheckedChanged += new EventHandler(this.EnableAutoAddressingCheckBox_CheckedChanged);

			this.moduleNumberPanel.Controls.Add(this.moduleNumberNumericUpDown);
			this.moduleNumberPanel.Controls.Add(this.label1);
			resources.ApplyResources(this.moduleNumberPanel, "moduleNumberPanel");
			this.moduleNumberPanel.Name = "moduleNumberPanel";

			resources.ApplyResources(this.moduleNumberNumericUpDown, "moduleNumberNumericUpDown");
			this.moduleNumberNumericUpDown.Maximum = new decimal(new int[] {
			255,
			0,
			0,
			0});
			this.moduleNumberNumericUpDown.Name = "moduleNumberNumericUpDown";
			this.moduleNumberNumericUpDown.ValueChanged += new EventHandler(this.moduleNumberNumericUpDown_ValueChanged);

			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";

			this.panel2.Controls.Add(this.EnableAutoAddressingCheckBox);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";

			this.flowLayoutPanel1.Controls.Add(this.moduleNumberPanel);
			this.flowLayoutPanel1.Controls.Add(this.panel2);
			this.flowLayoutPanel1.Controls.Add(this.statusPage);
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";

			resources.ApplyResources(this.statusPage, "statusPage");
			this.statusPage.Name = "statusPage";

			this.errorProvider.ContainerControl = this;

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Name = "MasterConfigPage";
			this.moduleNumberPanel.ResumeLayout(false);
			this.moduleNumberPanel.PerformLayout();
			((ISupportInitialize)(this.moduleNumberNumericUpDown)).EndInit();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			((ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
		}

		private CheckBox EnableAutoAddressingCheckBox;
		private MasterStatusPage statusPage;
		private Panel moduleNumberPanel;
		private Label label1;
		private NumericUpDown moduleNumberNumericUpDown;
		private Panel panel2;
		private FlowLayoutPanel flowLayoutPanel1;
		private ErrorProvider errorProvider;
	}
}
