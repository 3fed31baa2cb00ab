namespace PELTELOR.ElreVia.ApplicationObject
{
	partial class DynamicMemorySettings
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DynamicMemorySettings));
			System.Windows.Forms.Label label1;
			this._cbSupport = new System.Windows.Forms.CheckBox();
			this._tbSize = new System.Windows.Forms.TextBox();
			this._lbSizeText = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._checkGenerateAppContent = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this._btLoad = new System.Windows.Forms.Button();
			this._textProductCode = new System.Windows.Forms.TextBox();
			this._textFirmCode = new System.Windows.Forms.TextBox();
			this._dropSelection = new System.Windows.Forms.ComboBox();
			this._lbProductCode = new System.Windows.Forms.Label();
			this._lbFirmCode = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _cbSupport
			// 
			resources.ApplyResources(this._cbSupport, "_cbSupport");
			this._cbSupport.Name = "_cbSupport";
			this._cbSupport.UseVisualStyleBackColor = true;
			this._cbSupport.CheckedChanged += new System.EventHandler(this._cbSupport_CheckedChanged);
			// 
			// _tbSize
			// 
			this._errorProvider.SetIconPadding(this._tbSize, ((int)(resources.GetObject("_tbSize.IconPadding"))));
			resources.ApplyResources(this._tbSize, "_tbSize");
			this._tbSize.Name = "_tbSize";
			this._tbSize.TextChanged += new System.EventHandler(this._tbSize_TextChanged);
			// 
			// _lbSizeText
			// 
			resources.ApplyResources(this._lbSizeText, "_lbSizeText");
			this._lbSizeText.Name = "_lbSizeText";
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.SystemColors.Control;
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _checkGenerateAppContent
			// 
			resources.ApplyResources(this._checkGenerateAppContent, "_checkGenerateAppContent");
			this._checkGenerateAppContent.Name = "_checkGenerateAppContent";
			this._checkGenerateAppContent.UseVisualStyleBackColor = true;
			this._checkGenerateAppContent.CheckedChanged += new System.EventHandler(this.OnDownloadAppInfo_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this._textFirmCode);
			this.groupBox2.Controls.Add(this._textProductCode);
			this.groupBox2.Controls.Add(this._btLoad);
			this.groupBox2.Controls.Add(this._dropSelection);
			this.groupBox2.Controls.Add(this._lbFirmCode);
			this.groupBox2.Controls.Add(this._lbProductCode);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// _btLoad
			// 
			resources.ApplyResources(this._btLoad, "_btLoad");
			this._btLoad.Name = "_btLoad";
			this._btLoad.UseVisualStyleBackColor = true;
			// 
			// _textProductCode
			// 
			resources.ApplyResources(this._textProductCode, "_textProductCode");
			this._textProductCode.Name = "_textProductCode";
			this._textProductCode.TextChanged += new System.EventHandler(this._textProductCode_TextChanged);
			// 
			// _textFirmCode
			// 
			resources.ApplyResources(this._textFirmCode, "_textFirmCode");
			this._textFirmCode.Name = "_textFirmCode";
			this._textFirmCode.TextChanged += new System.EventHandler(this._textFirmCode_TextChanged);
			// 
			// _dropSelection
			// 
			this._dropSelection.FormattingEnabled = true;
			resources.ApplyResources(this._dropSelection, "_dropSelection");
			this._dropSelection.Name = "_dropSelection";
			this._dropSelection.SelectedIndexChanged += new System.EventHandler(this._dropSelection_SelectedIndexChanged);
			// 
			// _lbProductCode
			// 
			resources.ApplyResources(this._lbProductCode, "_lbProductCode");
			this._lbProductCode.Name = "_lbProductCode";
			// 
			// _lbFirmCode
			// 
			resources.ApplyResources(this._lbFirmCode, "_lbFirmCode");
			this._lbFirmCode.Name = "_lbFirmCode";
			// 
			// DynamicMemorySettings
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this._checkGenerateAppContent);
			this.Controls.Add(label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this._lbSizeText);
			this.Controls.Add(this._tbSize);
			this.Controls.Add(this._cbSupport);
			this.Controls.Add(this.groupBox1);
			this.Name = "DynamicMemorySettings";
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private PELTELOR.ElreVia.Core.Objects.IEditor _editor;
		private bool _bReloadActive = false;
		private System.Windows.Forms.CheckBox _cbSupport;
		private System.Windows.Forms.TextBox _tbSize;
		private System.Windows.Forms.Label _lbSizeText;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		private System.Windows.Forms.CheckBox _checkGenerateAppContent;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button _btLoad;
		private System.Windows.Forms.Label _lbProductCode;
		private System.Windows.Forms.TextBox _textProductCode;
		private System.Windows.Forms.Label _lbFirmCode;
		private System.Windows.Forms.TextBox _textFirmCode;
		private System.Windows.Forms.ComboBox _dropSelection;

		private int _INDEX_NO_ENC;
		private int _INDEX_SIMPLE_ENC = 1;
		private int _INDEX_EXT_ENX = 2;

	}
}
