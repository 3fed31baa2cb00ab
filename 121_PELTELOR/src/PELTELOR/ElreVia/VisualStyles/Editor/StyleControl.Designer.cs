namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    partial class StyleControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( StyleControl ) );
            this.SuspendLayout();
            // 
            // StyleControl
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "StyleControl";
            this.Load += new System.EventHandler( this.StyleControl_Load );
            this.ResumeLayout( false );
        }

        #endregion
    }
}
