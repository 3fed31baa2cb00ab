namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.EditorPages
{
	partial class ConfigPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label unitIDLabel;
			System.Windows.Forms.Label inputAssemblySizeLabel;
			System.Windows.Forms.Label outputAssemblySizeLabel;
			System.Windows.Forms.Label outputAssemblySizeLabel1;
			System.Windows.Forms.Label inputAssemblySizeLabel1;
			System.Windows.Forms.Label UnitIDStatusLabel;
			System.Windows.Forms.Label InputSizeStatusLabel;
			System.Windows.Forms.Label OutputSizeStatusLabel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigPage));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.outputAssemblySize = new System.Windows.Forms.NumericUpDown();
			this.modbusTCPSlaveModelBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.inputAssemblySize = new System.Windows.Forms.NumericUpDown();
			this.unitIDTextBox = new System.Windows.Forms.TextBox();
			this.ioScanner = new System.Windows.Forms.CheckBox();
			this.timeOut = new System.Windows.Forms.NumericUpDown();
			this.enableTimeOut = new System.Windows.Forms.CheckBox();
			this.IPMasterAddress = new PELTELOR.ElreVia.Controls.Controls.IPAddressControl();
			this.iPMasterAddressLabel = new System.Windows.Forms.Label();
			this.slavePortLabel = new System.Windows.Forms.Label();
			this.slavePortNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.statusPanel = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.UnitIDStatusTextBox = new System.Windows.Forms.TextBox();
			this.modbusTCPSlaveStatusModelBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.IOScannerStatusCheckBox = new System.Windows.Forms.CheckBox();
			this.ipMasterStatus = new PELTELOR.ElreVia.Controls.Controls.IPAddressControl();
			this.IPMasterStatusLabel = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.TimeoutStatusTextBox = new System.Windows.Forms.TextBox();
			this.SlavePortStatusTextBox = new System.Windows.Forms.TextBox();
			this.InputSizeStatusTextBox = new System.Windows.Forms.TextBox();
			this.OutputSizeStatusTextBox = new System.Windows.Forms.TextBox();
			this.TimeOutStatusLabel = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			unitIDLabel = new System.Windows.Forms.Label();
			inputAssemblySizeLabel = new System.Windows.Forms.Label();
			outputAssemblySizeLabel = new System.Windows.Forms.Label();
			outputAssemblySizeLabel1 = new System.Windows.Forms.Label();
			inputAssemblySizeLabel1 = new System.Windows.Forms.Label();
			OutputSizeStatusLabel = new System.Windows.Forms.Label();
			InputSizeStatusLabel = new System.Windows.Forms.Label();
			UnitIDStatusLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.outputAssemblySize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.modbusTCPSlaveModelBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.inputAssemblySize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.timeOut)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.slavePortNumericUpDown)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.statusPanel.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.modbusTCPSlaveStatusModelBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// unitIDLabel
			// 
			resources.ApplyResources(unitIDLabel, "unitIDLabel");
			unitIDLabel.Name = "unitIDLabel";
			// 
			// inputAssemblySizeLabel
			// 
			resources.ApplyResources(inputAssemblySizeLabel, "inputAssemblySizeLabel");
			inputAssemblySizeLabel.Name = "inputAssemblySizeLabel";
			// 
			// outputAssemblySizeLabel
			// 
			resources.ApplyResources(outputAssemblySizeLabel, "outputAssemblySizeLabel");
			outputAssemblySizeLabel.Name = "outputAssemblySizeLabel";
			// 
			// outputAssemblySizeLabel1
			// 
			resources.ApplyResources(outputAssemblySizeLabel1, "label1");
			outputAssemblySizeLabel1.Name = "label1";
			// 
			// inputAssemblySizeLabel1
			// 
			resources.ApplyResources(inputAssemblySizeLabel1, "label2");
			inputAssemblySizeLabel1.Name = "label2";
			// 
			// OutputSizeStatusLabel
			// 
			resources.ApplyResources(OutputSizeStatusLabel, "label3");
			OutputSizeStatusLabel.Name = "label3";
			// 
			// InputSizeStatusLabel
			// 
			resources.ApplyResources(InputSizeStatusLabel, "label4");
			InputSizeStatusLabel.Name = "label4";
			// 
			// UnitIDStatusLabel
			// 
			resources.ApplyResources(UnitIDStatusLabel, "label6");
			UnitIDStatusLabel.Name = "label6";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(outputAssemblySizeLabel, 0, 7);
			this.tableLayoutPanel1.Controls.Add(this.outputAssemblySize, 1, 7);
			this.tableLayoutPanel1.Controls.Add(inputAssemblySizeLabel, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.inputAssemblySize, 1, 6);
			this.tableLayoutPanel1.Controls.Add(this.unitIDTextBox, 1, 4);
			this.tableLayoutPanel1.Controls.Add(unitIDLabel, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.ioScanner, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.timeOut, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.enableTimeOut, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.IPMasterAddress, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.iPMasterAddressLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.slavePortLabel, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.slavePortNumericUpDown, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// outputAssemblySize
			// 
			resources.ApplyResources(this.outputAssemblySize, "outputAssemblySize");
			this.outputAssemblySize.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.modbusTCPSlaveModelBindingSource, "OutputAssemblySize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.outputAssemblySize.Name = "outputAssemblySize";
			// 
			// modbusTCPSlaveModelBindingSource
			// 
			this.modbusTCPSlaveModelBindingSource.DataSource = typeof(PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.ModbusTCPSlaveModel);
			// 
			// inputAssemblySize
			// 
			resources.ApplyResources(this.inputAssemblySize, "inputAssemblySize");
			this.inputAssemblySize.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.modbusTCPSlaveModelBindingSource, "InputAssemblySize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.inputAssemblySize.Name = "inputAssemblySize";
			// 
			// unitIDTextBox
			// 
			resources.ApplyResources(this.unitIDTextBox, "unitIDTextBox");
			this.unitIDTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modbusTCPSlaveModelBindingSource, "UnitID", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.unitIDTextBox.Name = "unitIDTextBox";
			// 
			// ioScanner
			// 
			resources.ApplyResources(this.ioScanner, "ioScanner");
			this.ioScanner.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.modbusTCPSlaveModelBindingSource, "IOScannerActivity", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.ioScanner.Name = "ioScanner";
			this.ioScanner.UseVisualStyleBackColor = true;
			// 
			// timeOut
			// 
			resources.ApplyResources(this.timeOut, "timeOut");
			this.timeOut.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.modbusTCPSlaveModelBindingSource, "TimeOut", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.timeOut.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.modbusTCPSlaveModelBindingSource, "TimeoutEnabled", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.timeOut.Name = "timeOut";
			// 
			// enableTimeOut
			// 
			resources.ApplyResources(this.enableTimeOut, "enableTimeOut");
			this.enableTimeOut.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.modbusTCPSlaveModelBindingSource, "TimeOutSelected", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.enableTimeOut.Name = "enableTimeOut";
			this.enableTimeOut.UseVisualStyleBackColor = true;
			// 
			// IPMasterAddress
			// 
			this.IPMasterAddress.AddressBytes = new byte[] {
        ((byte)(0)),
        ((byte)(0)),
        ((byte)(0)),
        ((byte)(0))};
			resources.ApplyResources(this.IPMasterAddress, "IPMasterAddress");
			this.IPMasterAddress.BackColor = System.Drawing.SystemColors.Window;
			this.IPMasterAddress.DataBindings.Add(new System.Windows.Forms.Binding("AddressBytes", this.modbusTCPSlaveModelBindingSource, "IPMasterAddress", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.IPMasterAddress.MinimumSize = new System.Drawing.Size(136, 20);
			this.IPMasterAddress.Name = "IPMasterAddress";
			this.IPMasterAddress.ReadOnly = false;
			// 
			// iPMasterAddressLabel
			// 
			resources.ApplyResources(this.iPMasterAddressLabel, "iPMasterAddressLabel");
			this.iPMasterAddressLabel.Name = "iPMasterAddressLabel";
			// 
			// slavePortLabel
			// 
			resources.ApplyResources(this.slavePortLabel, "slavePortLabel");
			this.slavePortLabel.Name = "slavePortLabel";
			// 
			// slavePortNumericUpDown
			// 
			resources.ApplyResources(this.slavePortNumericUpDown, "slavePortNumericUpDown");
			this.slavePortNumericUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.modbusTCPSlaveModelBindingSource, "Port", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.slavePortNumericUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.modbusTCPSlaveModelBindingSource, "PortEditable", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.slavePortNumericUpDown.Maximum = new decimal(new int[] {
			32000,
			0,
			0,
			0});
			this.slavePortNumericUpDown.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.slavePortNumericUpDown.Name = "slavePortNumericUpDown";
			this.slavePortNumericUpDown.Value = new decimal(new int[] {
			502,
			0,
			0,
			0});
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(outputAssemblySizeLabel1, 0, 7);
			this.tableLayoutPanel2.Controls.Add(this.numericUpDown1, 0, 7);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// numericUpDown1
			// 
			resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
			this.numericUpDown1.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.modbusTCPSlaveModelBindingSource, "OutputAssemblySize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.numericUpDown1.Name = "numericUpDown1";
			// 
			// statusPanel
			// 
			this.statusPanel.Controls.Add(this.tableLayoutPanel3);
			resources.ApplyResources(this.statusPanel, "statusPanel");
			this.statusPanel.Name = "statusPanel";
			this.statusPanel.TabStop = false;
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(OutputSizeStatusLabel, 0, 7);
			this.tableLayoutPanel3.Controls.Add(InputSizeStatusLabel, 0, 6);
			this.tableLayoutPanel3.Controls.Add(this.UnitIDStatusTextBox, 1, 4);
			this.tableLayoutPanel3.Controls.Add(UnitIDStatusLabel, 0, 4);
			this.tableLayoutPanel3.Controls.Add(this.IOScannerStatusCheckBox, 0, 2);
			this.tableLayoutPanel3.Controls.Add(this.ipMasterStatus, 1, 0);
			this.tableLayoutPanel3.Controls.Add(this.IPMasterStatusLabel, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.label8, 0, 3);
			this.tableLayoutPanel3.Controls.Add(this.panel2, 1, 2);
			this.tableLayoutPanel3.Controls.Add(this.TimeoutStatusTextBox, 1, 1);
			this.tableLayoutPanel3.Controls.Add(this.SlavePortStatusTextBox, 1, 3);
			this.tableLayoutPanel3.Controls.Add(this.InputSizeStatusTextBox, 1, 6);
			this.tableLayoutPanel3.Controls.Add(this.OutputSizeStatusTextBox, 1, 7);
			this.tableLayoutPanel3.Controls.Add(this.TimeOutStatusLabel, 0, 1);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// UnitIDStatusTextBox
			// 
			resources.ApplyResources(this.UnitIDStatusTextBox, "UnitIDStatusTextBox");
			this.UnitIDStatusTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modbusTCPSlaveStatusModelBindingSource, "UnitID", true));
			this.UnitIDStatusTextBox.Name = "UnitIDStatusTextBox";
			this.UnitIDStatusTextBox.ReadOnly = true;
			// 
			// modbusTCPSlaveStatusModelBindingSource
			// 
			this.modbusTCPSlaveStatusModelBindingSource.DataSource = typeof(PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.ModbusTCPSlaveStatusModel);
			// 
			// IOScannerStatusCheckBox
			// 
			resources.ApplyResources(this.IOScannerStatusCheckBox, "IOScannerStatusCheckBox");
			this.IOScannerStatusCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.modbusTCPSlaveStatusModelBindingSource, "IOScannerActivity", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.IOScannerStatusCheckBox.Name = "IOScannerStatusCheckBox";
			this.IOScannerStatusCheckBox.UseVisualStyleBackColor = true;
			// 
			// ipMasterStatus
			// 
			this.ipMasterStatus.AddressBytes = new byte[] {
        ((byte)(0)),
        ((byte)(0)),
        ((byte)(0)),
        ((byte)(0))};
			resources.ApplyResources(this.ipMasterStatus, "ipMasterStatus");
			this.ipMasterStatus.BackColor = System.Drawing.SystemColors.Window;
			this.ipMasterStatus.DataBindings.Add(new System.Windows.Forms.Binding("AddressBytes", this.modbusTCPSlaveStatusModelBindingSource, "IPMasterAddress", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.ipMasterStatus.MinimumSize = new System.Drawing.Size(136, 20);
			this.ipMasterStatus.Name = "ipMasterStatus";
			this.ipMasterStatus.ReadOnly = true;
			// 
			// IPMasterStatusLabel
			// 
			resources.ApplyResources(this.IPMasterStatusLabel, "IPMasterStatusLabel");
			this.IPMasterStatusLabel.Name = "IPMasterStatusLabel";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// TimeoutStatusTextBox
			// 
			this.TimeoutStatusTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modbusTCPSlaveStatusModelBindingSource, "TimeOut", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			resources.ApplyResources(this.TimeoutStatusTextBox, "TimeoutStatusTextBox");
			this.TimeoutStatusTextBox.Name = "TimeoutStatusTextBox";
			this.TimeoutStatusTextBox.ReadOnly = true;
			// 
			// SlavePortStatusTextBox
			// 
			this.SlavePortStatusTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modbusTCPSlaveStatusModelBindingSource, "Port", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			resources.ApplyResources(this.SlavePortStatusTextBox, "SlavePortStatusTextBox");
			this.SlavePortStatusTextBox.Name = "SlavePortStatusTextBox";
			this.SlavePortStatusTextBox.ReadOnly = true;
			// 
			// InputSizeStatusTextBox
			// 
			this.InputSizeStatusTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modbusTCPSlaveStatusModelBindingSource, "InputAssemblySize", true));
			resources.ApplyResources(this.InputSizeStatusTextBox, "InputSizeStatusTextBox");
			this.InputSizeStatusTextBox.Name = "InputSizeStatusTextBox";
			this.InputSizeStatusTextBox.ReadOnly = true;
			// 
			// OutputSizeStatusTextBox
			// 
			this.OutputSizeStatusTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modbusTCPSlaveStatusModelBindingSource, "OutputAssemblySize", true));
			resources.ApplyResources(this.OutputSizeStatusTextBox, "OutputSizeStatusTextBox");
			this.OutputSizeStatusTextBox.Name = "OutputSizeStatusTextBox";
			this.OutputSizeStatusTextBox.ReadOnly = true;
			// 
			// TimeOutStatusLabel
			// 
			resources.ApplyResources(this.TimeOutStatusLabel, "TimeOutStatusLabel");
			this.TimeOutStatusLabel.Name = "TimeOutStatusLabel";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			this.errorProvider.DataSource = this.modbusTCPSlaveModelBindingSource;
			// 
			// ConfigPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.statusPanel);
			this.Controls.Add(this.groupBox1);
			this.Name = "ConfigPage";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.outputAssemblySize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.modbusTCPSlaveModelBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.inputAssemblySize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.timeOut)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.slavePortNumericUpDown)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.statusPanel.ResumeLayout(false);
			this.statusPanel.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.modbusTCPSlaveStatusModelBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.BindingSource modbusTCPSlaveModelBindingSource;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private PELTELOR.ElreVia.Controls.Controls.IPAddressControl IPMasterAddress;
		private System.Windows.Forms.CheckBox enableTimeOut;
		private System.Windows.Forms.NumericUpDown timeOut;
		private System.Windows.Forms.CheckBox ioScanner;
		private System.Windows.Forms.Label slavePortLabel;
		private System.Windows.Forms.NumericUpDown slavePortNumericUpDown;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox unitIDTextBox;
		private System.Windows.Forms.NumericUpDown inputAssemblySize;
		private System.Windows.Forms.NumericUpDown outputAssemblySize;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label iPMasterAddressLabel;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.GroupBox statusPanel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		private System.Windows.Forms.TextBox UnitIDStatusTextBox;
		private System.Windows.Forms.CheckBox IOScannerStatusCheckBox;
		private PELTELOR.ElreVia.Controls.Controls.IPAddressControl ipMasterStatus;
		private System.Windows.Forms.Label IPMasterStatusLabel;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TextBox TimeoutStatusTextBox;
		private System.Windows.Forms.TextBox SlavePortStatusTextBox;
		private System.Windows.Forms.TextBox InputSizeStatusTextBox;
		private System.Windows.Forms.TextBox OutputSizeStatusTextBox;
		private System.Windows.Forms.Label TimeOutStatusLabel;
		private System.Windows.Forms.BindingSource modbusTCPSlaveStatusModelBindingSource;
		private System.Windows.Forms.ErrorProvider errorProvider;
	}
}
