namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    partial class MSEOptionsEditorControl
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MSEOptionsEditorControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_checkShowInstName = new System.Windows.Forms.CheckBox();
            this.m_checkShowCom = new System.Windows.Forms.CheckBox();
            this.m_checkShowPar = new System.Windows.Forms.CheckBox();
            this.m_checkShowRef = new System.Windows.Forms.CheckBox();
            this.m_checkShowIO = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_ButtonFontComments = new System.Windows.Forms.Button();
            this.m_ButtonFontText = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.m_colorIOs = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.m_colorRefs = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.m_colorParams = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.m_colorText = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.m_colorBCon = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.m_colorACon = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.label3 = new System.Windows.Forms.Label();
            this.m_colorStdCon = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.m_textStepSpaceV = new System.Windows.Forms.TextBox();
            this.label = new System.Windows.Forms.Label();
            this.m_textStepWidth = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_FontDialog = new System.Windows.Forms.FontDialog();
            this.m_checkShowOnlineVars = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_checkShowOnlineVars);
            this.groupBox1.Controls.Add(this.m_checkShowInstName);
            this.groupBox1.Controls.Add(this.m_checkShowCom);
            this.groupBox1.Controls.Add(this.m_checkShowPar);
            this.groupBox1.Controls.Add(this.m_checkShowRef);
            this.groupBox1.Controls.Add(this.m_checkShowIO);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_checkShowInstName
            // 
            resources.ApplyResources(this.m_checkShowInstName, "m_checkShowInstName");
            this.m_checkShowInstName.Name = "m_checkShowInstName";
            this.m_checkShowInstName.UseVisualStyleBackColor = true;
            this.m_checkShowInstName.CheckedChanged += new System.EventHandler(this.m_checkInstName_CheckedChanged);
            // 
            // m_checkShowCom
            // 
            resources.ApplyResources(this.m_checkShowCom, "m_checkShowCom");
            this.m_checkShowCom.Name = "m_checkShowCom";
            this.m_checkShowCom.UseVisualStyleBackColor = true;
            this.m_checkShowCom.CheckedChanged += new System.EventHandler(this.m_checkShowCom_CheckedChanged);
            // 
            // m_checkShowPar
            // 
            resources.ApplyResources(this.m_checkShowPar, "m_checkShowPar");
            this.m_checkShowPar.Name = "m_checkShowPar";
            this.m_checkShowPar.UseVisualStyleBackColor = true;
            this.m_checkShowPar.CheckedChanged += new System.EventHandler(this.m_checkShowPar_CheckedChanged);
            // 
            // m_checkShowRef
            // 
            resources.ApplyResources(this.m_checkShowRef, "m_checkShowRef");
            this.m_checkShowRef.Name = "m_checkShowRef";
            this.m_checkShowRef.UseVisualStyleBackColor = true;
            this.m_checkShowRef.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            // 
            // m_checkShowIO
            // 
            resources.ApplyResources(this.m_checkShowIO, "m_checkShowIO");
            this.m_checkShowIO.Name = "m_checkShowIO";
            this.m_checkShowIO.UseVisualStyleBackColor = true;
            this.m_checkShowIO.CheckedChanged += new System.EventHandler(this.m_checkShowIO_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_ButtonFontComments);
            this.groupBox2.Controls.Add(this.m_ButtonFontText);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.m_colorIOs);
            this.groupBox2.Controls.Add(this.m_colorRefs);
            this.groupBox2.Controls.Add(this.m_colorParams);
            this.groupBox2.Controls.Add(this.m_colorText);
            this.groupBox2.Controls.Add(this.m_colorBCon);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.m_colorACon);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.m_colorStdCon);
            this.groupBox2.Controls.Add(this.m_textStepSpaceV);
            this.groupBox2.Controls.Add(this.label);
            this.groupBox2.Controls.Add(this.m_textStepWidth);
            this.groupBox2.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // m_ButtonFontComments
            // 
            resources.ApplyResources(this.m_ButtonFontComments, "m_ButtonFontComments");
            this.m_ButtonFontComments.Name = "m_ButtonFontComments";
            this.m_ButtonFontComments.UseVisualStyleBackColor = true;
            this.m_ButtonFontComments.Click += new System.EventHandler(this.m_ButtonFontComments_Click);
            // 
            // m_ButtonFontText
            // 
            resources.ApplyResources(this.m_ButtonFontText, "m_ButtonFontText");
            this.m_ButtonFontText.Name = "m_ButtonFontText";
            this.m_ButtonFontText.UseVisualStyleBackColor = true;
            this.m_ButtonFontText.Click += new System.EventHandler(this.m_FontText_Click);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // m_colorIOs
            // 
            this.m_colorIOs.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_colorIOs, "m_colorIOs");
            ((System.Windows.Forms.Control)this.m_colorIOs).Name = "m_colorIOs";
            this.m_colorIOs.SelectedNamedColor = null;
            this.m_colorIOs.SelectedColorChanged += new System.EventHandler(this.m_colorIOs_ColorChanged);
            // 
            // m_colorRefs
            // 
            this.m_colorRefs.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_colorRefs, "m_colorRefs");
            ((System.Windows.Forms.Control)this.m_colorRefs).Name = "m_colorRefs";
            this.m_colorRefs.SelectedNamedColor = null;
            this.m_colorRefs.SelectedColorChanged += new System.EventHandler(this.m_colorRefs_ColorChanged);
            // 
            // m_colorParams
            // 
            this.m_colorParams.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_colorParams, "m_colorParams");
            ((System.Windows.Forms.Control)this.m_colorParams).Name = "m_colorParams";
            this.m_colorParams.SelectedNamedColor = null;
            this.m_colorParams.SelectedColorChanged += new System.EventHandler(this.m_colorParams_ColorChanged);
            // 
            // m_colorText
            // 
            this.m_colorText.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_colorText, "m_colorText");
            ((System.Windows.Forms.Control)this.m_colorText).Name = "m_colorText";
            this.m_colorText.SelectedNamedColor = null;
            this.m_colorText.SelectedColorChanged += new System.EventHandler(this.m_colorText_ColorChanged);
            // 
            // m_colorBCon
            // 
            this.m_colorBCon.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_colorBCon, "m_colorBCon");
            ((System.Windows.Forms.Control)this.m_colorBCon).Name = "m_colorBCon";
            this.m_colorBCon.SelectedNamedColor = null;
            this.m_colorBCon.SelectedColorChanged += new System.EventHandler(this.m_colorBCon_ColorChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_colorACon
            // 
            this.m_colorACon.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_colorACon, "m_colorACon");
            ((System.Windows.Forms.Control)this.m_colorACon).Name = "m_colorACon";
            this.m_colorACon.SelectedNamedColor = null;
            this.m_colorACon.SelectedColorChanged += new System.EventHandler(this.m_colorACon_ColorChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_colorStdCon
            // 
            this.m_colorStdCon.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_colorStdCon, "m_colorStdCon");
            ((System.Windows.Forms.Control)this.m_colorStdCon).Name = "m_colorStdCon";
            this.m_colorStdCon.SelectedNamedColor = null;
            this.m_colorStdCon.SelectedColorChanged += new System.EventHandler(this.m_colorStdCon_ColorChanged);
            // 
            // m_textStepSpaceV
            // 
            resources.ApplyResources(this.m_textStepSpaceV, "m_textStepSpaceV");
            this.m_textStepSpaceV.Name = "m_textStepSpaceV";
            this.m_textStepSpaceV.Leave += new System.EventHandler(this.m_textStepSpaceV_Leave);
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.Name = "label";
            // 
            // m_textStepWidth
            // 
            resources.ApplyResources(this.m_textStepWidth, "m_textStepWidth");
            this.m_textStepWidth.Name = "m_textStepWidth";
            this.m_textStepWidth.Leave += new System.EventHandler(this.m_textStepWidth_Leave);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_checkShowOnlineVars
            // 
            resources.ApplyResources(this.m_checkShowOnlineVars, "m_checkShowOnlineVars");
            this.m_checkShowOnlineVars.Name = "m_checkShowOnlineVars";
            this.m_checkShowOnlineVars.UseVisualStyleBackColor = true;
            this.m_checkShowOnlineVars.CheckedChanged += new System.EventHandler(this.m_checkShowOnlineVars_CheckedChanged);
            // 
            // MSEOptionsEditorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "MSEOptionsEditorControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox m_checkShowCom;
        private System.Windows.Forms.CheckBox m_checkShowPar;
        private System.Windows.Forms.CheckBox m_checkShowRef;
        private System.Windows.Forms.CheckBox m_checkShowIO;
        private System.Windows.Forms.TextBox m_textStepWidth;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_textStepSpaceV;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.CheckBox m_checkShowInstName;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorStdCon;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorIOs;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorRefs;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorParams;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorText;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorBCon;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorACon;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.FontDialog m_FontDialog;
        private System.Windows.Forms.Button m_ButtonFontText;
        private System.Windows.Forms.Button m_ButtonFontComments;
        private System.Windows.Forms.CheckBox m_checkShowOnlineVars;
    }
}
