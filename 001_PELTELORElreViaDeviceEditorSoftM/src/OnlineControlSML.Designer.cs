namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    partial class OnlineControlSML
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnlineControlSML));
            this.tbCommunicationState = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tbFBError = new System.Windows.Forms.TextBox();
            this.tbAxisState = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbDriveInterfaceError = new System.Windows.Forms.TextBox();
            this.lbDriveInterfaceError = new System.Windows.Forms.Label();
            this.tbDriveInterfaceErrorStr = new System.Windows.Forms.TextBox();
            this.lbDriveInterfaceErrorStr = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // tbCommunicationState
            // 
            resources.ApplyResources(this.tbCommunicationState, "tbCommunicationState");
            this.tbCommunicationState.Name = "tbCommunicationState";
            this.tbCommunicationState.ReadOnly = true;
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
            // tbFBError
            // 
            resources.ApplyResources(this.tbFBError, "tbFBError");
            this.tbFBError.Name = "tbFBError";
            this.tbFBError.ReadOnly = true;
            // 
            // tbAxisState
            // 
            resources.ApplyResources(this.tbAxisState, "tbAxisState");
            this.tbAxisState.Name = "tbAxisState";
            this.tbAxisState.ReadOnly = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // tbDriveInterfaceError
            // 
            resources.ApplyResources(this.tbDriveInterfaceError, "tbDriveInterfaceError");
            this.tbDriveInterfaceError.Name = "tbDriveInterfaceError";
            this.tbDriveInterfaceError.ReadOnly = true;
            // 
            // lbDriveInterfaceError
            // 
            resources.ApplyResources(this.lbDriveInterfaceError, "lbDriveInterfaceError");
            this.lbDriveInterfaceError.Name = "lbDriveInterfaceError";
            // 
            // tbDriveInterfaceErrorStr
            // 
            resources.ApplyResources(this.tbDriveInterfaceErrorStr, "tbDriveInterfaceErrorStr");
            this.tbDriveInterfaceErrorStr.Name = "tbDriveInterfaceErrorStr";
            this.tbDriveInterfaceErrorStr.ReadOnly = true;
            // 
            // lbDriveInterfaceErrorStr
            // 
            resources.ApplyResources(this.lbDriveInterfaceErrorStr, "lbDriveInterfaceErrorStr");
            this.lbDriveInterfaceErrorStr.Name = "lbDriveInterfaceErrorStr";
            // 
            // OnlineControlSML
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbDriveInterfaceErrorStr);
            this.Controls.Add(this.lbDriveInterfaceErrorStr);
            this.Controls.Add(this.tbDriveInterfaceError);
            this.Controls.Add(this.lbDriveInterfaceError);
            this.Controls.Add(this.tbAxisState);
            this.Controls.Add(this.tbCommunicationState);
            this.Controls.Add(this.tbFBError);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label7);
            this.Name = "OnlineControlSML";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbCommunicationState;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbFBError;
        private System.Windows.Forms.TextBox tbAxisState;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbDriveInterfaceError;
        private System.Windows.Forms.Label lbDriveInterfaceError;
        private System.Windows.Forms.TextBox tbDriveInterfaceErrorStr;
        private System.Windows.Forms.Label lbDriveInterfaceErrorStr;
    }
}
