using System.Windows.Forms;
namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    partial class MappingControl
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MappingControl));
            this.m_dgvInputs = new System.Windows.Forms.DataGridView();
            this.m_dgvOutputs = new System.Windows.Forms.DataGridView();
            this.m_cbAutoMap = new System.Windows.Forms.CheckBox();
            this.lOutputs = new System.Windows.Forms.Label();
            this.lInputs = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvInputs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvOutputs)).BeginInit();
            this.SuspendLayout();
            // 
            // m_dgvInputs
            // 
            this.m_dgvInputs.AllowUserToAddRows = false;
            this.m_dgvInputs.AllowUserToDeleteRows = false;
            this.m_dgvInputs.AllowUserToResizeRows = false;
            resources.ApplyResources(this.m_dgvInputs, "m_dgvInputs");
            this.m_dgvInputs.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.m_dgvInputs.BackgroundColor = System.Drawing.SystemColors.Window;
            this.m_dgvInputs.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_dgvInputs.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.m_dgvInputs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.m_dgvInputs.GridColor = System.Drawing.SystemColors.Control;
            this.m_dgvInputs.MultiSelect = false;
            this.m_dgvInputs.Name = "m_dgvInputs";
            this.m_dgvInputs.RowHeadersVisible = false;
            this.m_dgvInputs.RowTemplate.Height = 18;
            this.m_dgvInputs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.m_dgvInputs.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.MappingChanged);
            // 
            // m_dgvOutputs
            // 
            this.m_dgvOutputs.AllowUserToAddRows = false;
            this.m_dgvOutputs.AllowUserToDeleteRows = false;
            this.m_dgvOutputs.AllowUserToResizeRows = false;
            resources.ApplyResources(this.m_dgvOutputs, "m_dgvOutputs");
            this.m_dgvOutputs.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.m_dgvOutputs.BackgroundColor = System.Drawing.SystemColors.Window;
            this.m_dgvOutputs.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_dgvOutputs.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.m_dgvOutputs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.m_dgvOutputs.GridColor = System.Drawing.SystemColors.Control;
            this.m_dgvOutputs.MultiSelect = false;
            this.m_dgvOutputs.Name = "m_dgvOutputs";
            this.m_dgvOutputs.RowHeadersVisible = false;
            this.m_dgvOutputs.RowTemplate.Height = 18;
            this.m_dgvOutputs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.m_dgvOutputs.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.MappingChanged);
            // 
            // m_cbAutoMap
            // 
            resources.ApplyResources(this.m_cbAutoMap, "m_cbAutoMap");
            this.m_cbAutoMap.Name = "m_cbAutoMap";
            this.m_cbAutoMap.CheckedChanged += new System.EventHandler(this.AutoMapChanged);
            // 
            // lOutputs
            // 
            resources.ApplyResources(this.lOutputs, "lOutputs");
            this.lOutputs.Name = "lOutputs";
            // 
            // lInputs
            // 
            resources.ApplyResources(this.lInputs, "lInputs");
            this.lInputs.Name = "lInputs";
            // 
            // MappingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_dgvInputs);
            this.Controls.Add(this.m_dgvOutputs);
            this.Controls.Add(this.m_cbAutoMap);
            this.Controls.Add(this.lOutputs);
            this.Controls.Add(this.lInputs);
            this.MinimumSize = new System.Drawing.Size(330, 200);
            this.Name = "MappingControl";
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvInputs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvOutputs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DataGridView m_dgvInputs;
        private DataGridView m_dgvOutputs;
        private CheckBox m_cbAutoMap;
        private Label lOutputs;
        private Label lInputs;
    }
}
