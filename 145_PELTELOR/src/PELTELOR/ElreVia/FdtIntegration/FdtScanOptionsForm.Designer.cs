namespace PELTELOR.ElreVia.FdtIntegration
{
    partial class FdtScanOptionsForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FdtScanOptionsForm));
            this._btCancel = new System.Windows.Forms.Button();
            this._btOk = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this._tbScanTimeout = new System.Windows.Forms.TextBox();
            this._rbFullRange = new System.Windows.Forms.RadioButton();
            this._rbManualRange = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this._tbEnd = new System.Windows.Forms.TextBox();
            this._tbStart = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.err = new System.Windows.Forms.ErrorProvider(this.components);
            this._rbUseGui = new System.Windows.Forms.RadioButton();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.err)).BeginInit();
            this.SuspendLayout();
            // 
            // _btCancel
            // 
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._btCancel, "_btCancel");
            this._btCancel.Name = "_btCancel";
            this._btCancel.UseVisualStyleBackColor = true;
            // 
            // _btOk
            // 
            this._btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._btOk, "_btOk");
            this._btOk.Name = "_btOk";
            this._btOk.UseVisualStyleBackColor = true;
            this._btOk.Click += new System.EventHandler(this._btOk_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _tbScanTimeout
            // 
            resources.ApplyResources(this._tbScanTimeout, "_tbScanTimeout");
            this._tbScanTimeout.Name = "_tbScanTimeout";
            this._tbScanTimeout.TextChanged += new System.EventHandler(this._tbScanTimeout_TextChanged);
            // 
            // _rbFullRange
            // 
            resources.ApplyResources(this._rbFullRange, "_rbFullRange");
            this._rbFullRange.Name = "_rbFullRange";
            this._rbFullRange.TabStop = true;
            this._rbFullRange.UseVisualStyleBackColor = true;
            this._rbFullRange.CheckedChanged += new System.EventHandler(this._rbFullRange_CheckedChanged);
            // 
            // _rbManualRange
            // 
            resources.ApplyResources(this._rbManualRange, "_rbManualRange");
            this._rbManualRange.Name = "_rbManualRange";
            this._rbManualRange.TabStop = true;
            this._rbManualRange.UseVisualStyleBackColor = true;
            this._rbManualRange.CheckedChanged += new System.EventHandler(this._rbManualRange_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this._tbEnd);
            this.groupBox2.Controls.Add(this._tbStart);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // _tbEnd
            // 
            resources.ApplyResources(this._tbEnd, "_tbEnd");
            this._tbEnd.Name = "_tbEnd";
            this._tbEnd.TextChanged += new System.EventHandler(this._tbEnd_TextChanged);
            // 
            // _tbStart
            // 
            resources.ApplyResources(this._tbStart, "_tbStart");
            this._tbStart.Name = "_tbStart";
            this._tbStart.TextChanged += new System.EventHandler(this._tbStart_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // err
            // 
            this.err.ContainerControl = this;
            // 
            // _rbUseGui
            // 
            resources.ApplyResources(this._rbUseGui, "_rbUseGui");
            this._rbUseGui.Name = "_rbUseGui";
            this._rbUseGui.TabStop = true;
            this._rbUseGui.UseVisualStyleBackColor = true;
            this._rbUseGui.CheckedChanged += new System.EventHandler(this._rbUseGui_CheckedChanged);
            // 
            // FdtScanOptionsForm
            // 
            this.AcceptButton = this._btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btCancel;
            this.Controls.Add(this._rbUseGui);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._rbManualRange);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this._rbFullRange);
            this.Controls.Add(this._tbScanTimeout);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._btOk);
            this.Controls.Add(this._btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FdtScanOptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.err)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button _btCancel;
        private System.Windows.Forms.Button _btOk;
        private System.Windows.Forms.RadioButton _rbFullRange;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox _tbScanTimeout;
        private System.Windows.Forms.RadioButton _rbManualRange;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox _tbEnd;
        private System.Windows.Forms.TextBox _tbStart;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ErrorProvider err;
        private System.Windows.Forms.RadioButton _rbUseGui;
    }
}
