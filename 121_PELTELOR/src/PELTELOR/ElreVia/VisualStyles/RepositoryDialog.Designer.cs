namespace PELTELOR.ElreVia.VisualStyles
{
    public partial class RepositoryDialog
    {
        /// <summary>
        /// Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Release resources that are in use.
        /// </summary>
        /// <param name="disposing">true, if managed resources shall be freed. Otherwise false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Generated code of designer

        /// <summary>
        /// Required support method for designer. Code must not be changed by code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RepositoryDialog));
            this._divider = new System.Windows.Forms.Label();
            this._closeButton = new System.Windows.Forms.Button();
            this._repositoryControl = new PELTELOR.ElreVia.VisualStyles.RepositoryControl();
            this.SuspendLayout();
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Name = "_divider";
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Name = "_closeButton";
            // 
            // _repositoryControl
            // 
            resources.ApplyResources(this._repositoryControl, "_repositoryControl");
            this._repositoryControl.MinimumSize = new System.Drawing.Size(412, 286);
            this._repositoryControl.Name = "_repositoryControl";
            // 
            // RepositoryDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._closeButton;
            this.Controls.Add(this._repositoryControl);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._divider);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RepositoryDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        #endregion

        #region Controls


        private System.Windows.Forms.Label _divider;
        private System.Windows.Forms.Button _closeButton;
        private RepositoryControl _repositoryControl;


        #endregion
    }
}
