namespace PELTELOR.ElreVia.VisualElem
{
	partial class InputBoxInputControl
	{ 
		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputBoxInputControl));
            this._tbVar = new System.Windows.Forms.TextBox();
            this._btVar = new System.Windows.Forms.Button();
            this._pnConfiguration = new System.Windows.Forms.Panel();
            this._cbNewEditType = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._lbEditType = new System.Windows.Forms.Label();
            this._gbEditVar = new System.Windows.Forms.GroupBox();
            this._rbUseTextVariable = new System.Windows.Forms.RadioButton();
            this._rbUseSpecificVariable = new System.Windows.Forms.RadioButton();
            this._panelConversion = new System.Windows.Forms.Panel();
            this._lbConversion = new System.Windows.Forms.Label();
            this._btConversion = new System.Windows.Forms.Button();
            this._tbConversion = new System.Windows.Forms.TextBox();
            this._cbPassword = new System.Windows.Forms.CheckBox();
            this._btDialogTitle = new System.Windows.Forms.Button();
            this._lbDialogTitle = new System.Windows.Forms.Label();
            this._tbDialogTitle = new System.Windows.Forms.TextBox();
            this._btMax = new System.Windows.Forms.Button();
            this._lbMax = new System.Windows.Forms.Label();
            this._tbMax = new System.Windows.Forms.TextBox();
            this._btMin = new System.Windows.Forms.Button();
            this._lbMin = new System.Windows.Forms.Label();
            this._tbMin = new System.Windows.Forms.TextBox();
            this._splitContVariable = new System.Windows.Forms.SplitContainer();
            this._gbEditVar.SuspendLayout();
            this._panelConversion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContVariable)).BeginInit();
            this._splitContVariable.Panel1.SuspendLayout();
            this._splitContVariable.Panel2.SuspendLayout();
            this._splitContVariable.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tbVar
            // 
            resources.ApplyResources(this._tbVar, "_tbVar");
            this._tbVar.Name = "_tbVar";
            this._tbVar.TextChanged += new System.EventHandler(this.VariableChanged);
            // 
            // _btVar
            // 
            resources.ApplyResources(this._btVar, "_btVar");
            this._btVar.Name = "_btVar";
            // 
            // _pnConfiguration
            // 
            resources.ApplyResources(this._pnConfiguration, "_pnConfiguration");
            this._pnConfiguration.Name = "_pnConfiguration";
            // 
            // _cbNewEditType
            // 
            this._cbNewEditType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cbNewEditType.FormattingEnabled = true;
            resources.ApplyResources(this._cbNewEditType, "_cbNewEditType");
            this._cbNewEditType.Name = "_cbNewEditType";
            // 
            // _lbEditType
            // 
            resources.ApplyResources(this._lbEditType, "_lbEditType");
            this._lbEditType.Name = "_lbEditType";
            // 
            // _gbEditVar
            // 
            this._gbEditVar.Controls.Add(this._rbUseTextVariable);
            this._gbEditVar.Controls.Add(this._rbUseSpecificVariable);
            this._gbEditVar.Controls.Add(this._tbVar);
            this._gbEditVar.Controls.Add(this._btVar);
            this._gbEditVar.Controls.Add(this._panelConversion);
            resources.ApplyResources(this._gbEditVar, "_gbEditVar");
            this._gbEditVar.Name = "_gbEditVar";
            this._gbEditVar.TabStop = false;
            // 
            // _rbUseTextVariable
            // 
            resources.ApplyResources(this._rbUseTextVariable, "_rbUseTextVariable");
            this._rbUseTextVariable.Name = "_rbUseTextVariable";
			this._rbUseTextVariable.TabStop = true;
            this._rbUseTextVariable.UseVisualStyleBackColor = true;
            this._rbUseTextVariable.CheckedChanged += new System.EventHandler(this._rbUseTextVariable_CheckedChanged);
            // 
            // _rbUseSpecificVariable
            // 
            resources.ApplyResources(this._rbUseSpecificVariable, "_rbUseSpecificVariable");
            this._rbUseSpecificVariable.Name = "_rbUseSpecificVariable";
			this._rbUseSpecificVariable.TabStop = true;
            this._rbUseSpecificVariable.UseVisualStyleBackColor = true;
            this._rbUseSpecificVariable.CheckedChanged += new System.EventHandler(this._rbUseSpecificVariable_CheckedChanged);
            // 
            // _panelConversion
            // 
            this._panelConversion.Controls.Add(this._lbConversion);
            this._panelConversion.Controls.Add(this._btConversion);
            this._panelConversion.Controls.Add(this._tbConversion);
            resources.ApplyResources(this._panelConversion, "_panelConversion");
            this._panelConversion.Name = "_panelConversion";
            // 
            // _lbConversion
            // 
            resources.ApplyResources(this._lbConversion, "_lbConversion");
            this._lbConversion.Name = "_lbConversion";
            // 
            // _btConversion
            // 
            this._btConversion.ForeColor = System.Drawing.Color.Transparent;
            this._btConversion.Image = global::PELTELOR.ElreVia.VisualElem.Strings.UnitConversion_Editor;
            resources.ApplyResources(this._btConversion, "_btConversion");
            this._btConversion.Name = "_btConversion";
            this._btConversion.UseVisualStyleBackColor = true;
            // 
            // _tbConversion
            // 
            resources.ApplyResources(this._tbConversion, "_tbConversion");
            this._tbConversion.Name = "_tbConversion";
			// 
			// _cbPassword
			// 
			resources.ApplyResources(this._cbPassword, "_cbPassword");
			this._cbPassword.Name = "_cbPassword";
			this._cbPassword.UseVisualStyleBackColor = true;
			// 
			// _btDialogTitle
			// 
			resources.ApplyResources(this._btDialogTitle, "_btDialogTitle");
			this._btDialogTitle.Name = "_btDialogTitle";
			// 
			// _lbDialogTitle
			// 
			resources.ApplyResources(this._lbDialogTitle, "_lbDialogTitle");
			this._lbDialogTitle.Name = "_lbDialogTitle";
			// 
			// _tbDialogTitle
			// 
			resources.ApplyResources(this._tbDialogTitle, "_tbDialogTitle");
			this._tbDialogTitle.Name = "_tbDialogTitle";
			// 
			// _btMax
			// 
			resources.ApplyResources(this._btMax, "_btMax");
			this._btMax.Name = "_btMax";
			// 
			// _lbMax
			// 
			resources.ApplyResources(this._lbMax, "_lbMax");
			this._lbMax.Name = "_lbMax";
			// 
			// _tbMax
			// 
			resources.ApplyResources(this._tbMax, "_tbMax");
			this._tbMax.Name = "_tbMax";
			// 
			// _btMin
			// 
			resources.ApplyResources(this._btMin, "_btMin");
			this._btMin.Name = "_btMin";
			// 
			// _lbMin
			// 
			resources.ApplyResources(this._lbMin, "_lbMin");
			this._lbMin.Name = "_lbMin";
			// 
			// _tbMin
			// 
			resources.ApplyResources(this._tbMin, "_tbMin");
			this._tbMin.Name = "_tbMin";
			// 
			// _splitContVariable
			// 
			this._splitContVariable.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			resources.ApplyResources(this._splitContVariable, "_splitContVariable");
			this._splitContVariable.Name = "_splitContVariable";
            // 
            // _splitContVariable.Panel1
            // 
            this._splitContVariable.Panel1.Controls.Add(this._cbNewEditType);
            this._splitContVariable.Panel1.Controls.Add(this._lbEditType);
            this._splitContVariable.Panel1.Controls.Add(this._gbEditVar);
            this._splitContVariable.Panel1.Controls.Add(this._pnConfiguration);
			// 
			// _splitContVariable.Panel2
			// 
			this._splitContVariable.Panel2.Controls.Add(this._tbMin);
			this._splitContVariable.Panel2.Controls.Add(this._lbMin);
			this._splitContVariable.Panel2.Controls.Add(this._btMin);
			this._splitContVariable.Panel2.Controls.Add(this._cbPassword);
			this._splitContVariable.Panel2.Controls.Add(this._tbMax);
			this._splitContVariable.Panel2.Controls.Add(this._btDialogTitle);
			this._splitContVariable.Panel2.Controls.Add(this._lbMax);
			this._splitContVariable.Panel2.Controls.Add(this._lbDialogTitle);
			this._splitContVariable.Panel2.Controls.Add(this._btMax);
			this._splitContVariable.Panel2.Controls.Add(this._tbDialogTitle);
			// 
			// InputBoxInputControl
			// 
            this.Controls.Add(this._splitContVariable);
            this.Name = "InputBoxInputControl";
            resources.ApplyResources(this, "$this");
            this._gbEditVar.ResumeLayout(false);
            this._gbEditVar.PerformLayout();
            this._panelConversion.ResumeLayout(false);
            this._panelConversion.PerformLayout();
			this._splitContVariable.Panel1.ResumeLayout(false);
			this._splitContVariable.Panel2.ResumeLayout(false);
			this._splitContVariable.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._splitContVariable)).EndInit();
			this._splitContVariable.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
