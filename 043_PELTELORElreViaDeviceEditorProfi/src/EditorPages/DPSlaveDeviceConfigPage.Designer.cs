namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave.EditorPages
{
	partial class DPSlaveDeviceConfigPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label addressLabel;
			System.Windows.Forms.Label baudrateLabel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DPSlaveDeviceConfigPage));
			this.maxInputLenLabel = new System.Windows.Forms.Label();
			this.maxOutputLenLabel = new System.Windows.Forms.Label();
			this.addressNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.baudrateComboBox = new System.Windows.Forms.ComboBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.dPSlaveDeviceConfigBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.SettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.maxInputLenNumericUpDown = new PELTELOR.ElreVia.DeviceEditorProfibusSlave.EditorPages.ExtNumericUpDown();
			this.maxOutputLenNumericUpDown = new PELTELOR.ElreVia.DeviceEditorProfibusSlave.EditorPages.ExtNumericUpDown();
			this.profibusLogoPictureBox = new System.Windows.Forms.PictureBox();
			this.addressTextBox = new System.Windows.Forms.TextBox();
			this.dPSlaveDeviceStatusBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.telegramTextBox = new System.Windows.Forms.TextBox();
			this.statusPanel = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.softwareVersionTextBox = new System.Windows.Forms.TextBox();
			this.networkStateTextBox = new System.Windows.Forms.TextBox();
			this.moduleStateTextBox = new System.Windows.Forms.TextBox();
			this.baudrateTextBox = new System.Windows.Forms.TextBox();
			addressLabel = new System.Windows.Forms.Label();
			baudrateLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label addressLabel1 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label baudrateLabel1 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label moduleStatusLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label networkStatusLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label telegramLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label softwareVersionLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.addressNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dPSlaveDeviceConfigBindingSource)).BeginInit();
			this.SettingsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxInputLenNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.maxOutputLenNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.profibusLogoPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dPSlaveDeviceStatusBindingSource)).BeginInit();
			this.statusPanel.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// addressLabel
			// 
			resources.ApplyResources(addressLabel, "addressLabel");
			addressLabel.Name = "addressLabel";
			// 
			// baudrateLabel
			// 
			resources.ApplyResources(baudrateLabel, "baudrateLabel");
			baudrateLabel.Name = "baudrateLabel";
			// 
			// maxInputLenLabel
			// 
			resources.ApplyResources(this.maxInputLenLabel, "maxInputLenLabel");
			this.maxInputLenLabel.Name = "maxInputLenLabel";
			// 
			// maxOutputLenLabel
			// 
			resources.ApplyResources(this.maxOutputLenLabel, "maxOutputLenLabel");
			this.maxOutputLenLabel.Name = "maxOutputLenLabel";
			// 
			// addressLabel1
			// 
			resources.ApplyResources(addressLabel1, "addressLabel1");
			addressLabel1.Name = "addressLabel1";
			// 
			// baudrateLabel1
			// 
			resources.ApplyResources(baudrateLabel1, "baudrateLabel1");
			baudrateLabel1.Name = "baudrateLabel1";
			// 
			// moduleStatusLabel
			// 
			resources.ApplyResources(moduleStatusLabel, "moduleStatusLabel");
			moduleStatusLabel.Name = "moduleStatusLabel";
			// 
			// networkStatusLabel
			// 
			resources.ApplyResources(networkStatusLabel, "networkStatusLabel");
			networkStatusLabel.Name = "networkStatusLabel";
			// 
			// telegramLabel
			// 
			resources.ApplyResources(telegramLabel, "telegramLabel");
			telegramLabel.Name = "telegramLabel";
			// 
			// softwareVersionLabel
			// 
			resources.ApplyResources(softwareVersionLabel, "softwareVersionLabel");
			softwareVersionLabel.Name = "softwareVersionLabel";
			// 
			// addressNumericUpDown
			// 
			resources.ApplyResources(this.addressNumericUpDown, "addressNumericUpDown");
			this.addressNumericUpDown.Maximum = new decimal(new int[] {
            126,
            0,
            0,
            0});
			this.addressNumericUpDown.Name = "addressNumericUpDown";
			// 
			// baudrateComboBox
			// 
			this.baudrateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.baudrateComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.baudrateComboBox, "baudrateComboBox");
			this.baudrateComboBox.Name = "baudrateComboBox";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			this.errorProvider.DataSource = this.dPSlaveDeviceConfigBindingSource;
			// 
			// dPSlaveDeviceConfigBindingSource
			// 
			this.dPSlaveDeviceConfigBindingSource.DataSource = typeof(DPSlaveDeviceConfig);
			// 
			// SettingsGroupBox
			// 
			this.SettingsGroupBox.Controls.Add(this.maxInputLenNumericUpDown);
			this.SettingsGroupBox.Controls.Add(this.maxOutputLenNumericUpDown);
			this.SettingsGroupBox.Controls.Add(addressLabel);
			this.SettingsGroupBox.Controls.Add(this.addressNumericUpDown);
			this.SettingsGroupBox.Controls.Add(baudrateLabel);
			this.SettingsGroupBox.Controls.Add(this.baudrateComboBox);
			this.SettingsGroupBox.Controls.Add(this.maxInputLenLabel);
			this.SettingsGroupBox.Controls.Add(this.maxOutputLenLabel);
			resources.ApplyResources(this.SettingsGroupBox, "SettingsGroupBox");
			this.SettingsGroupBox.Name = "SettingsGroupBox";
			this.SettingsGroupBox.TabStop = false;
			// 
			// maxInputLenNumericUpDown
			// 
			resources.ApplyResources(this.maxInputLenNumericUpDown, "maxInputLenNumericUpDown");
			this.maxInputLenNumericUpDown.Name = "maxInputLenNumericUpDown";
			// 
			// maxOutputLenNumericUpDown
			// 
			resources.ApplyResources(this.maxOutputLenNumericUpDown, "maxOutputLenNumericUpDown");
			this.maxOutputLenNumericUpDown.Maximum = new decimal(new int[] {
            128,
            0,
            0,
            0});
			this.maxOutputLenNumericUpDown.Name = "maxOutputLenNumericUpDown";
			this.maxOutputLenNumericUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// profibusLogoPictureBox
			// 
			resources.ApplyResources(this.profibusLogoPictureBox, "profibusLogoPictureBox");
			this.profibusLogoPictureBox.Image = global::PELTELOR.ElreVia.DeviceEditorProfibusSlave.Res.profibusLogo;
			this.profibusLogoPictureBox.Name = "profibusLogoPictureBox";
			this.profibusLogoPictureBox.TabStop = false;
			// 
			// addressTextBox
			// 
			this.addressTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dPSlaveDeviceStatusBindingSource, "Address", true));
			resources.ApplyResources(this.addressTextBox, "addressTextBox");
			this.addressTextBox.Name = "addressTextBox";
			this.addressTextBox.ReadOnly = true;
			// 
			// dPSlaveDeviceStatusBindingSource
			// 
			this.dPSlaveDeviceStatusBindingSource.DataSource = typeof(DPSlaveDeviceStatus);
			// 
			// telegramTextBox
			// 
			this.telegramTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dPSlaveDeviceStatusBindingSource, "Telegram", true));
			resources.ApplyResources(this.telegramTextBox, "telegramTextBox");
			this.telegramTextBox.Name = "telegramTextBox";
			this.telegramTextBox.ReadOnly = true;
			// 
			// statusPanel
			// 
			this.statusPanel.Controls.Add(this.groupBox1);
			resources.ApplyResources(this.statusPanel, "statusPanel");
			this.statusPanel.Name = "statusPanel";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(softwareVersionLabel);
			this.groupBox1.Controls.Add(this.softwareVersionTextBox);
			this.groupBox1.Controls.Add(this.networkStateTextBox);
			this.groupBox1.Controls.Add(this.moduleStateTextBox);
			this.groupBox1.Controls.Add(this.baudrateTextBox);
			this.groupBox1.Controls.Add(addressLabel1);
			this.groupBox1.Controls.Add(this.telegramTextBox);
			this.groupBox1.Controls.Add(this.addressTextBox);
			this.groupBox1.Controls.Add(telegramLabel);
			this.groupBox1.Controls.Add(baudrateLabel1);
			this.groupBox1.Controls.Add(networkStatusLabel);
			this.groupBox1.Controls.Add(moduleStatusLabel);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// softwareVersionTextBox
			// 
			this.softwareVersionTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dPSlaveDeviceStatusBindingSource, "SoftwareVersion", true));
			resources.ApplyResources(this.softwareVersionTextBox, "softwareVersionTextBox");
			this.softwareVersionTextBox.Name = "softwareVersionTextBox";
			this.softwareVersionTextBox.ReadOnly = true;
			// 
			// networkStateTextBox
			// 
			this.networkStateTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dPSlaveDeviceStatusBindingSource, "NetworkStatus", true));
			resources.ApplyResources(this.networkStateTextBox, "networkStateTextBox");
			this.networkStateTextBox.Name = "networkStateTextBox";
			this.networkStateTextBox.ReadOnly = true;
			// 
			// moduleStateTextBox
			// 
			this.moduleStateTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dPSlaveDeviceStatusBindingSource, "ModuleStatus", true));
			resources.ApplyResources(this.moduleStateTextBox, "moduleStateTextBox");
			this.moduleStateTextBox.Name = "moduleStateTextBox";
			this.moduleStateTextBox.ReadOnly = true;
			// 
			// baudrateTextBox
			// 
			this.baudrateTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.dPSlaveDeviceStatusBindingSource, "Baudrate", true));
			resources.ApplyResources(this.baudrateTextBox, "baudrateTextBox");
			this.baudrateTextBox.Name = "baudrateTextBox";
			this.baudrateTextBox.ReadOnly = true;
			// 
			// DPSlaveDeviceConfigPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.statusPanel);
			this.Controls.Add(this.profibusLogoPictureBox);
			this.Controls.Add(this.SettingsGroupBox);
			this.Name = "DPSlaveDeviceConfigPage";
			((System.ComponentModel.ISupportInitialize)(this.addressNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dPSlaveDeviceConfigBindingSource)).EndInit();
			this.SettingsGroupBox.ResumeLayout(false);
			this.SettingsGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxInputLenNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.maxOutputLenNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.profibusLogoPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dPSlaveDeviceStatusBindingSource)).EndInit();
			this.statusPanel.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label maxInputLenLabel;
		private System.Windows.Forms.Label maxOutputLenLabel;
		private System.Windows.Forms.NumericUpDown addressNumericUpDown;
		private System.Windows.Forms.ComboBox baudrateComboBox;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.BindingSource dPSlaveDeviceConfigBindingSource;
		private System.Windows.Forms.GroupBox SettingsGroupBox;
		private System.Windows.Forms.PictureBox profibusLogoPictureBox;
		private System.Windows.Forms.TextBox addressTextBox;
		private System.Windows.Forms.BindingSource dPSlaveDeviceStatusBindingSource;
		private System.Windows.Forms.TextBox telegramTextBox;
		private System.Windows.Forms.Panel statusPanel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox networkStateTextBox;
		private System.Windows.Forms.TextBox moduleStateTextBox;
		private System.Windows.Forms.TextBox baudrateTextBox;
		private System.Windows.Forms.TextBox softwareVersionTextBox;
		private ExtNumericUpDown maxOutputLenNumericUpDown;
		private ExtNumericUpDown maxInputLenNumericUpDown;
	}
}
