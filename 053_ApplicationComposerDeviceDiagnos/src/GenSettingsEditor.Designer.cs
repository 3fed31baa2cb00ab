namespace ApplicationComposerDeviceDiagnosis
{
	partial class GenSettingsEditor
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenSettingsEditor));
			this.m_lbBaseVisu = new System.Windows.Forms.Label();
			this.m_cbDDGVisu = new System.Windows.Forms.ComboBox();
			this.m_cbPLCTemp = new System.Windows.Forms.ComboBox();
			this.m_lbPLCTemp = new System.Windows.Forms.Label();
			this.m_cbBusTemp = new System.Windows.Forms.ComboBox();
			this.m_lbBusTemp = new System.Windows.Forms.Label();
			this.m_cbStackTemp = new System.Windows.Forms.ComboBox();
			this.m_lbStackTemp = new System.Windows.Forms.Label();
			this.m_cbParentDevTemp = new System.Windows.Forms.ComboBox();
			this.m_lbParentDevTemp = new System.Windows.Forms.Label();
			this.m_tbWidth = new System.Windows.Forms.TextBox();
			this.m_lbWidth = new System.Windows.Forms.Label();
			this.m_tbHeight = new System.Windows.Forms.TextBox();
			this.m_lbHeight = new System.Windows.Forms.Label();
			this.m_tbSpacing = new System.Windows.Forms.TextBox();
			this.m_lbSpacing = new System.Windows.Forms.Label();
			this.m_lbChildDevTemp = new System.Windows.Forms.Label();
			this.m_cbChildDevTemp = new System.Windows.Forms.ComboBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_lbDetailsTemp = new System.Windows.Forms.Label();
			this.m_cbDetailsTemp = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_lbBaseVisu
			// 
			resources.ApplyResources(this.m_lbBaseVisu, "m_lbBaseVisu");
			this.m_lbBaseVisu.Name = "m_lbBaseVisu";
			// 
			// m_cbDDGVisu
			// 
			this.m_cbDDGVisu.FormattingEnabled = true;
			resources.ApplyResources(this.m_cbDDGVisu, "m_cbDDGVisu");
			this.m_cbDDGVisu.Name = "m_cbDDGVisu";
			this.m_cbDDGVisu.SelectedIndexChanged += new System.EventHandler(this.m_cbDDGVisu_SelectedIndexChanged);
			// 
			// m_cbPLCTemp
			// 
			this.m_cbPLCTemp.FormattingEnabled = true;
			resources.ApplyResources(this.m_cbPLCTemp, "m_cbPLCTemp");
			this.m_cbPLCTemp.Name = "m_cbPLCTemp";
			this.m_cbPLCTemp.SelectedIndexChanged += new System.EventHandler(this.m_cbPLCTemp_SelectedIndexChanged);
			// 
			// m_lbPLCTemp
			// 
			resources.ApplyResources(this.m_lbPLCTemp, "m_lbPLCTemp");
			this.m_lbPLCTemp.Name = "m_lbPLCTemp";
			// 
			// m_cbBusTemp
			// 
			this.m_cbBusTemp.FormattingEnabled = true;
			resources.ApplyResources(this.m_cbBusTemp, "m_cbBusTemp");
			this.m_cbBusTemp.Name = "m_cbBusTemp";
			this.m_cbBusTemp.SelectedIndexChanged += new System.EventHandler(this.m_cbBusTemp_SelectedIndexChanged);
			// 
			// m_lbBusTemp
			// 
			resources.ApplyResources(this.m_lbBusTemp, "m_lbBusTemp");
			this.m_lbBusTemp.Name = "m_lbBusTemp";
			// 
			// m_cbStackTemp
			// 
			this.m_cbStackTemp.FormattingEnabled = true;
			resources.ApplyResources(this.m_cbStackTemp, "m_cbStackTemp");
			this.m_cbStackTemp.Name = "m_cbStackTemp";
			this.m_cbStackTemp.SelectedIndexChanged += new System.EventHandler(this.m_cbStackTemp_SelectedIndexChanged);
			// 
			// m_lbStackTemp
			// 
			resources.ApplyResources(this.m_lbStackTemp, "m_lbStackTemp");
			this.m_lbStackTemp.Name = "m_lbStackTemp";
			// 
			// m_cbParentDevTemp
			// 
			this.m_cbParentDevTemp.FormattingEnabled = true;
			resources.ApplyResources(this.m_cbParentDevTemp, "m_cbParentDevTemp");
			this.m_cbParentDevTemp.Name = "m_cbParentDevTemp";
			this.m_cbParentDevTemp.SelectedIndexChanged += new System.EventHandler(this.m_cbParentDevTemp_SelectedIndexChanged);
			// 
			// m_lbParentDevTemp
			// 
			resources.ApplyResources(this.m_lbParentDevTemp, "m_lbParentDevTemp");
			this.m_lbParentDevTemp.Name = "m_lbParentDevTemp";
			// 
			// m_tbWidth
			// 
			resources.ApplyResources(this.m_tbWidth, "m_tbWidth");
			this.m_tbWidth.Name = "m_tbWidth";
			this.m_tbWidth.TextChanged += new System.EventHandler(this.m_tbWidth_TextChanged);
			// 
			// m_lbWidth
			// 
			resources.ApplyResources(this.m_lbWidth, "m_lbWidth");
			this.m_lbWidth.Name = "m_lbWidth";
			// 
			// m_tbHeight
			// 
			resources.ApplyResources(this.m_tbHeight, "m_tbHeight");
			this.m_tbHeight.Name = "m_tbHeight";
			this.m_tbHeight.TextChanged += new System.EventHandler(this.m_tbHeight_TextChanged);
			// 
			// m_lbHeight
			// 
			resources.ApplyResources(this.m_lbHeight, "m_lbHeight");
			this.m_lbHeight.Name = "m_lbHeight";
			// 
			// m_tbSpacing
			// 
			resources.ApplyResources(this.m_tbSpacing, "m_tbSpacing");
			this.m_tbSpacing.Name = "m_tbSpacing";
			this.m_tbSpacing.TextChanged += new System.EventHandler(this.m_tbSpacing_TextChanged);
			// 
			// m_lbSpacing
			// 
			resources.ApplyResources(this.m_lbSpacing, "m_lbSpacing");
			this.m_lbSpacing.Name = "m_lbSpacing";
			// 
			// m_lbChildDevTemp
			// 
			resources.ApplyResources(this.m_lbChildDevTemp, "m_lbChildDevTemp");
			this.m_lbChildDevTemp.Name = "m_lbChildDevTemp";
			// 
			// m_cbChildDevTemp
			// 
			this.m_cbChildDevTemp.FormattingEnabled = true;
			resources.ApplyResources(this.m_cbChildDevTemp, "m_cbChildDevTemp");
			this.m_cbChildDevTemp.Name = "m_cbChildDevTemp";
			this.m_cbChildDevTemp.SelectedIndexChanged += new System.EventHandler(this.m_cbChildDevTemp_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_cbDetailsTemp);
			this.groupBox1.Controls.Add(this.m_lbDetailsTemp);
			this.groupBox1.Controls.Add(this.m_lbChildDevTemp);
			this.groupBox1.Controls.Add(this.m_lbBaseVisu);
			this.groupBox1.Controls.Add(this.m_cbChildDevTemp);
			this.groupBox1.Controls.Add(this.m_cbDDGVisu);
			this.groupBox1.Controls.Add(this.m_cbPLCTemp);
			this.groupBox1.Controls.Add(this.m_lbPLCTemp);
			this.groupBox1.Controls.Add(this.m_cbBusTemp);
			this.groupBox1.Controls.Add(this.m_lbBusTemp);
			this.groupBox1.Controls.Add(this.m_cbStackTemp);
			this.groupBox1.Controls.Add(this.m_lbStackTemp);
			this.groupBox1.Controls.Add(this.m_lbParentDevTemp);
			this.groupBox1.Controls.Add(this.m_cbParentDevTemp);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// m_lbDetailsTemp
			// 
			resources.ApplyResources(this.m_lbDetailsTemp, "m_lbDetailsTemp");
			this.m_lbDetailsTemp.Name = "m_lbDetailsTemp";
			// 
			// m_cbDetailsTemp
			// 
			this.m_cbDetailsTemp.FormattingEnabled = true;
			resources.ApplyResources(this.m_cbDetailsTemp, "m_cbDetailsTemp");
			this.m_cbDetailsTemp.Name = "m_cbDetailsTemp";
			this.m_cbDetailsTemp.SelectedIndexChanged += new System.EventHandler(this.m_cbDetailsTemp_SelectedIndexChanged);
			// 
			// GenSettingsEditor
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_lbSpacing);
			this.Controls.Add(this.m_tbSpacing);
			this.Controls.Add(this.m_lbHeight);
			this.Controls.Add(this.m_tbHeight);
			this.Controls.Add(this.m_lbWidth);
			this.Controls.Add(this.m_tbWidth);
			this.Controls.Add(this.groupBox1);
			this.Name = "GenSettingsEditor";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label m_lbBaseVisu;
		private System.Windows.Forms.ComboBox m_cbDDGVisu;
		private System.Windows.Forms.ComboBox m_cbPLCTemp;
		private System.Windows.Forms.Label m_lbPLCTemp;
		private System.Windows.Forms.ComboBox m_cbBusTemp;
		private System.Windows.Forms.Label m_lbBusTemp;
		private System.Windows.Forms.ComboBox m_cbStackTemp;
		private System.Windows.Forms.Label m_lbStackTemp;
		private System.Windows.Forms.ComboBox m_cbParentDevTemp;
		private System.Windows.Forms.Label m_lbParentDevTemp;
		private System.Windows.Forms.TextBox m_tbWidth;
		private System.Windows.Forms.Label m_lbWidth;
		private System.Windows.Forms.TextBox m_tbHeight;
		private System.Windows.Forms.Label m_lbHeight;
		private System.Windows.Forms.TextBox m_tbSpacing;
		private System.Windows.Forms.Label m_lbSpacing;
		private System.Windows.Forms.Label m_lbChildDevTemp;
		private System.Windows.Forms.ComboBox m_cbChildDevTemp;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox m_cbDetailsTemp;
		private System.Windows.Forms.Label m_lbDetailsTemp;
	}
}
