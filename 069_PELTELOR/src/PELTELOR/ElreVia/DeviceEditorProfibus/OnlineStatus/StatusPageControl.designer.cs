namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
    partial class StatusPageControl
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

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusPageControl));
            this._readDiagButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _readDiagButton
            // 
            resources.ApplyResources(this._readDiagButton, "_readDiagButton");
            this._readDiagButton.Name = "_readDiagButton";
            this._readDiagButton.UseVisualStyleBackColor = true;
            this._readDiagButton.Click += new System.EventHandler(this.ReadDiagButton_Click);
            // 
            // StatusPageControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._readDiagButton);
            this.Name = "StatusPageControl";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button _readDiagButton;

        #region IStatusPageAdditionalControl Members
        private int _ConnectorId;

        private PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame _ParentFrame;		
        #endregion

        private object _connectObject = new object();
        private bool _bShared;
        private PELTELOR.ElreVia.Core.Online.IOnlineDevice _onlineDevice;
    }
}
