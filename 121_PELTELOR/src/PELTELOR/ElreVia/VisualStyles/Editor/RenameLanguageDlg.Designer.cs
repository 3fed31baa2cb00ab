namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    partial class RenameLanguageDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( RenameLanguageDlg ) );
            this._cancel = new System.Windows.Forms.Button();
            this._ok = new System.Windows.Forms.Button();
            this._lbl = new System.Windows.Forms.Label();
            this._language = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _cancel
            // 
            resources.ApplyResources( this._cancel, "_cancel" );
            this._cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel.Name = "_cancel";
            this._cancel.UseVisualStyleBackColor = true;
            // 
            // _ok
            // 
            resources.ApplyResources( this._ok, "_ok" );
            this._ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._ok.Name = "_ok";
            this._ok.UseVisualStyleBackColor = true;
            // 
            // _lbl
            // 
            resources.ApplyResources( this._lbl, "_lbl" );
            this._lbl.Name = "_lbl";
            // 
            // _language
            // 
            resources.ApplyResources( this._language, "_language" );
            this._language.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this._language.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this._language.Name = "_language";
            this._language.TextChanged += new System.EventHandler( this._language_TextChanged );
            // 
            // RenameLanguageDlg
            // 
            this.AcceptButton = this._ok;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel;
            this.Controls.Add( this._language );
            this.Controls.Add( this._lbl );
            this.Controls.Add( this._cancel );
            this.Controls.Add( this._ok );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RenameLanguageDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button _cancel;
        private System.Windows.Forms.Button _ok;
        private System.Windows.Forms.Label _lbl;
        private System.Windows.Forms.TextBox _language;
    }
}
