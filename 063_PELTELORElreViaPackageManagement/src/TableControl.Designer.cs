namespace PELTELOR.ElreVia.PackageManagement
{
    partial class TableControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableControl));
            this._cboLanguage = new System.Windows.Forms.ComboBox();
            this._btnAddLanguage = new System.Windows.Forms.Button();
            this._btnDeleteLanguage = new System.Windows.Forms.Button();
            this._cmTranslations = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._lvTranslations = new System.Windows.Forms.DataGridView();
            this._cmTranslations.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lvTranslations)).BeginInit();
            this.SuspendLayout();
            // 
            // _cboLanguage
            // 
            this._cboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cboLanguage, "_cboLanguage");
            this._cboLanguage.Name = "_cboLanguage";
            this._cboLanguage.DropDown += new System.EventHandler(this.OnCboLanguageDropDown);
            this._cboLanguage.SelectedValueChanged += new System.EventHandler(this.OnLanguageSelectedValueChanged);
            // 
            // _btnAddLanguage
            // 
            this._btnAddLanguage.Image = Properties.Resources.GrantPermissionSmall;
            resources.ApplyResources(this._btnAddLanguage, "_btnAddLanguage");
            this._btnAddLanguage.Name = "_btnAddLanguage";
            this._btnAddLanguage.UseVisualStyleBackColor = true;
            this._btnAddLanguage.Click += new System.EventHandler(this.OnBtnAddLanguageClick);
            this._btnAddLanguage.MouseHover += new System.EventHandler(this.OnBtnAddLanguageMouseHover);
            // 
            // _btnDeleteLanguage
            // 
            this._btnDeleteLanguage.Image = Properties.Resources.Delete;
            resources.ApplyResources(this._btnDeleteLanguage, "_btnDeleteLanguage");
            this._btnDeleteLanguage.Name = "_btnDeleteLanguage";
            this._btnDeleteLanguage.UseVisualStyleBackColor = true;
            this._btnDeleteLanguage.Click += new System.EventHandler(this.OnBtnDeleteLanguageClick);
            this._btnDeleteLanguage.MouseHover += new System.EventHandler(this.OnBtnDeleteLanguageMouseHover);
            // 
            // _cmTranslations
            // 
            this._cmTranslations.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addValueToolStripMenuItem,
            this.deleteValueToolStripMenuItem});
            this._cmTranslations.Name = "contextMenuStrip1";
            resources.ApplyResources(this._cmTranslations, "_cmTranslations");
            this._cmTranslations.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuTranslationsOpening);
            // 
            // addValueToolStripMenuItem
            // 
            this.addValueToolStripMenuItem.Image = Properties.Resources.GrantPermissionSmall;
            this.addValueToolStripMenuItem.Name = "addValueToolStripMenuItem";
            resources.ApplyResources(this.addValueToolStripMenuItem, "addValueToolStripMenuItem");
            this.addValueToolStripMenuItem.Text = Properties.Resources.ContextMenuAddText;
            this.addValueToolStripMenuItem.Click += new System.EventHandler(this.OnAddValueToolStripMenuItemClick);
            // 
            // deleteValueToolStripMenuItem
            // 
            this.deleteValueToolStripMenuItem.Image = Properties.Resources.Delete;
            this.deleteValueToolStripMenuItem.Name = "deleteValueToolStripMenuItem";
            resources.ApplyResources(this.deleteValueToolStripMenuItem, "deleteValueToolStripMenuItem");
            this.deleteValueToolStripMenuItem.Text = Properties.Resources.ContextMenuDeleteText;
            this.deleteValueToolStripMenuItem.Click += new System.EventHandler(this.OnDeleteValueToolStripMenuItemClick);
            // 
            // _lvTranslations
            // 
            resources.ApplyResources(this._lvTranslations, "_lvTranslations");
            this._lvTranslations.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._lvTranslations.ContextMenuStrip = this._cmTranslations;
            this._lvTranslations.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this._lvTranslations.Name = "_lvTranslations";
            this._lvTranslations.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnLvTranslationsCellContentClick);
            this._lvTranslations.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnLvTranslationsMouseDown);
            // 
            // TableControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._lvTranslations);
            this.Controls.Add(this._btnDeleteLanguage);
            this.Controls.Add(this._btnAddLanguage);
            this.Controls.Add(this._cboLanguage);
            this.Name = "TableControl";
            this._cmTranslations.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._lvTranslations)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ComboBox _cboLanguage;
        private System.Windows.Forms.Button _btnAddLanguage;
        private System.Windows.Forms.Button _btnDeleteLanguage;
        private System.Windows.Forms.ContextMenuStrip _cmTranslations;
        private System.Windows.Forms.ToolStripMenuItem addValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteValueToolStripMenuItem;
        private System.Windows.Forms.DataGridView _lvTranslations;
    }
}
