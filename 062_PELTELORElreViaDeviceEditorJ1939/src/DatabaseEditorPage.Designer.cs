namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    partial class DatabaseEditorPage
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseEditorPage));
            this._lblDatabase = new System.Windows.Forms.Label();
            this._cbDatabase = new System.Windows.Forms.ComboBox();
            this._managerConfigBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.databaseListBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.label24 = new System.Windows.Forms.Label();
            this._gbDatabase = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this._managerConfigBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseListBindingSource)).BeginInit();
            this._gbDatabase.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblDatabase
            // 
            resources.ApplyResources(this._lblDatabase, "_lblDatabase");
            this._lblDatabase.Name = "_lblDatabase";
            // 
            // _cbDatabase
            // 
            this._cbDatabase.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", this._managerConfigBindingSource, "DatabaseName", true));
            this._cbDatabase.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this._managerConfigBindingSource, "bDatabaseNameCtrlEnabled", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._cbDatabase.DataSource = this.databaseListBindingSource;
            this._cbDatabase.DisplayMember = "Value";
            this._cbDatabase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbDatabase.FormattingEnabled = true;
            resources.ApplyResources(this._cbDatabase, "_cbDatabase");
            this._cbDatabase.Name = "_cbDatabase";
            this._cbDatabase.ValueMember = "Key";
            // 
            // _managerConfigBindingSource
            // 
            this._managerConfigBindingSource.DataSource = typeof(PELTELOR.ElreVia.DeviceEditorJ1939.ManagerConfigModel);
            // 
            // databaseListBindingSource
            // 
            this.databaseListBindingSource.DataMember = "DatabaseList";
            this.databaseListBindingSource.DataSource = this._managerConfigBindingSource;
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.BackColor = System.Drawing.SystemColors.Control;
            this.label24.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.label24.Name = "label24";
            // 
            // _gbDatabase
            // 
            this._gbDatabase.Controls.Add(this._lblDatabase);
            this._gbDatabase.Controls.Add(this._cbDatabase);
            resources.ApplyResources(this._gbDatabase, "_gbDatabase");
            this._gbDatabase.Name = "_gbDatabase";
            this._gbDatabase.TabStop = false;
            // 
            // DatabaseEditorPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._gbDatabase);
            this.Controls.Add(this.label24);
            this.Name = "DatabaseEditorPage";
            ((System.ComponentModel.ISupportInitialize)(this._managerConfigBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseListBindingSource)).EndInit();
            this._gbDatabase.ResumeLayout(false);
            this._gbDatabase.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label _lblDatabase;
        private System.Windows.Forms.ComboBox _cbDatabase;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.GroupBox _gbDatabase;
        private System.Windows.Forms.BindingSource _managerConfigBindingSource;
        private System.Windows.Forms.BindingSource databaseListBindingSource;
    }
}
