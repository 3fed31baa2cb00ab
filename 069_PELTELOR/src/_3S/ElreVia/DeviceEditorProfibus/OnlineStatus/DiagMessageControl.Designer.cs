namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
	partial class DiagMessageControl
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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagMessageControl));
			this._diagTable = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._stationStatusLabel = new System.Windows.Forms.Label();
			this._stationStatusTextBox = new System.Windows.Forms.TextBox();
			this._masterAddressLabel = new System.Windows.Forms.Label();
			this._masterAddressTextBox = new System.Windows.Forms.TextBox();
			this._identNrLabel = new System.Windows.Forms.Label();
			this._identNrTextBox = new System.Windows.Forms.TextBox();
			this._extDiagLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _diagTable
			// 
			resources.ApplyResources(this._diagTable, "_diagTable");
			this._diagTable.BackColor = System.Drawing.SystemColors.Window;
			this._diagTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._diagTable.DoNotShrinkColumnsAutomatically = false;
			this._diagTable.ForceFocusOnClick = false;
			this._diagTable.GridLines = true;
			this._diagTable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._diagTable.HideSelection = false;
			this._diagTable.ImmediateEdit = true;
			this._diagTable.Indent = 20;
			this._diagTable.KeepColumnWidthsAdjusted = false;
			this._diagTable.Model = null;
			this._diagTable.MultiSelect = false;
			this._diagTable.Name = "_diagTable";
			this._diagTable.NoSearchStrings = false;
			this._diagTable.OpenEditOnDblClk = true;
			this._diagTable.ReadOnly = false;
			this._diagTable.Scrollable = true;
			this._diagTable.ShowLines = true;
			this._diagTable.ShowPlusMinus = true;
			this._diagTable.ShowRootLines = true;
			this._diagTable.ToggleOnDblClk = false;
			// 
			// _stationStatusLabel
			// 
			resources.ApplyResources(this._stationStatusLabel, "_stationStatusLabel");
			this._stationStatusLabel.Name = "_stationStatusLabel";
			// 
			// _stationStatusTextBox
			// 
			resources.ApplyResources(this._stationStatusTextBox, "_stationStatusTextBox");
			this._stationStatusTextBox.Name = "_stationStatusTextBox";
			this._stationStatusTextBox.ReadOnly = true;
			// 
			// _masterAddressLabel
			// 
			resources.ApplyResources(this._masterAddressLabel, "_masterAddressLabel");
			this._masterAddressLabel.Name = "_masterAddressLabel";
			// 
			// _masterAddressTextBox
			// 
			resources.ApplyResources(this._masterAddressTextBox, "_masterAddressTextBox");
			this._masterAddressTextBox.Name = "_masterAddressTextBox";
			this._masterAddressTextBox.ReadOnly = true;
			// 
			// _identNrLabel
			// 
			resources.ApplyResources(this._identNrLabel, "_identNrLabel");
			this._identNrLabel.Name = "_identNrLabel";
			// 
			// _identNrTextBox
			// 
			resources.ApplyResources(this._identNrTextBox, "_identNrTextBox");
			this._identNrTextBox.Name = "_identNrTextBox";
			this._identNrTextBox.ReadOnly = true;
			// 
			// _extDiagLabel
			// 
			resources.ApplyResources(this._extDiagLabel, "_extDiagLabel");
			this._extDiagLabel.Name = "_extDiagLabel";
			// 
			// DiagMessageControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._extDiagLabel);
			this.Controls.Add(this._identNrTextBox);
			this.Controls.Add(this._identNrLabel);
			this.Controls.Add(this._masterAddressTextBox);
			this.Controls.Add(this._masterAddressLabel);
			this.Controls.Add(this._stationStatusTextBox);
			this.Controls.Add(this._stationStatusLabel);
			this.Controls.Add(this._diagTable);
			this.Name = "DiagMessageControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		public PELTELOR.ElreVia.Controls.Controls.TreeTableView _diagTable;
		private System.Windows.Forms.Label _stationStatusLabel;
		private System.Windows.Forms.TextBox _stationStatusTextBox;
		private System.Windows.Forms.Label _masterAddressLabel;
		private System.Windows.Forms.TextBox _masterAddressTextBox;
		private System.Windows.Forms.Label _identNrLabel;
		private System.Windows.Forms.TextBox _identNrTextBox;
		private System.Windows.Forms.Label _extDiagLabel;
	}
}
