/*
 * Shows scanned slaves in a multi-select tree table and passes the user's selection to a
 * ScanDialogController. The controller is attached through the Controller property, which also
 * registers this control on it; it must be set before the selection changes, since the selection
 * handler writes to it. DisplaySlaves builds a fresh model from the slave list on each call, and
 * the checkNotInProject box toggles whether that model shows only differences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceScan;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
    public class ScanControl : UserControl
    {
        private ErrorProvider errorProvider = new ErrorProvider();

        public static readonly Guid GUID_DEVICEIDENTIFACTION = new Guid("{05ee0b98-6639-4276-bc32-b75578b819ef}");
        public static readonly Guid GUID_DEVICEOBJECTFACTORY = new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}");

        enum Columns
        {
            StationName,
            DeviceType
        }

        private ASiSlaveTreeTableModel _model;
        private ScanDialogController _controller;

        private IContainer components;
        private GroupBox groupBox1;
        private CheckBox checkNotInProject;
        private CheckBox _btIdentify;
        private Button _btNominate;
        private Button _btUpload;
        public TreeTableView _parametersTree;

        internal ScanDialogController Controller
        {
            get { return _controller; }
            // Setting the controller also points it back at this control, which is how the
            // controller's Scan reaches DisplaySlaves.
            set
            {
                _controller = value;
                Controller.ScanControl = this;
            }
        }

        public ScanControl()
        {
            InitializeComponent();
            _btIdentify.Visible = false;
            _btNominate.Visible = false;
            _btUpload.Visible = false;
            _parametersTree.SelectionChanged += _parametersTree_SelectionChanged;
        }

        #region Display slaves ##################################################################

        internal void DisplaySlaves(List<SlaveConfig> slaves)
        {
            // Each call replaces the previous model; the current checkbox state is copied in
            // before any node is added.
            _model = new ASiSlaveTreeTableModel(Controller);
            _model.ShowOnlyDifferences = checkNotInProject.Checked;
            // Nodes are added between BeginUpdate and EndUpdate so the tree redraws once after all
            // slaves are in; an empty list leaves an empty tree.
            _parametersTree.BeginUpdate();
            _model.ClearRootNodes();

            foreach (SlaveConfig slaveConfig in slaves)
            {
                _model.AddRootNode(new ASiSlaveNode(slaveConfig, Controller, _model, _model.Sentinel));
            }

            _parametersTree.Model = _model;
            
            _parametersTree.EndUpdate();
            _parametersTree.FitToControl (true, false, true);
        }
        
        private void _parametersTree_SelectionChanged(object sender, EventArgs e)
        {
            // Only ASiSlaveNode entries are forwarded; other selected model nodes are skipped. The
            // controller's setter then enables copying only for exactly one slave.
            List<ASiSlaveNode> slaveNodes = new List<ASiSlaveNode>();

            for (int index = 0; index < _parametersTree.SelectedNodes.Count; index++)
            {
                TreeTableViewNode node = _parametersTree.SelectedNodes[index];
                ITreeTableNode modelNode = _parametersTree.GetModelNode(node);

                if (modelNode is ASiSlaveNode)
                {
                    ASiSlaveNode slaveNode = (ASiSlaveNode)modelNode;
                    slaveNodes.Add(slaveNode);
                }
            }

            Controller.SelectedNodes = slaveNodes;
        }

        private void checkNotInProject_CheckedChanged(object sender, EventArgs e)
        {
            // _model exists only after DisplaySlaves has run; until then the checkbox state is
            // taken over when the model is built.
            if (_model == null)
            {
                return;
            }
            _model.ShowOnlyDifferences = checkNotInProject.Checked;
            _parametersTree.Refresh();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScanControl));
            this.groupBox1 = new GroupBox();
            this._btUpload = new Button();
            this._btIdentify = new CheckBox();
            this._btNominate = new Button();
            this._parametersTree = new TreeTableView();
            this.checkNotInProject = new CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this._btUpload);
            this.groupBox1.Controls.Add(this._btIdentify);
            this.groupBox1.Controls.Add(this._btNominate);
            this.groupBox1.Controls.Add(this._parametersTree);
            this.groupBox1.Controls.Add(this.checkNotInProject);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _btUpload
            // 
            resources.ApplyResources(this._btUpload, "_btUpload");
            this._btUpload.Name = "_btUpload";
            this._btUpload.UseVisualStyleBackColor = true;
            // 
            // _btIdentify
            // 
            resources.ApplyResources(this._btIdentify, "_btIdentify");
            this._btIdentify.Name = "_btIdentify";
            this._btIdentify.UseVisualStyleBackColor = true;
            // 
            // _btNominate
            // 
            resources.ApplyResources(this._btNominate, "_btNominate");
            this._btNominate.Name = "_btNominate";
            this._btNominate.UseVisualStyleBackColor = true;
            // 
            // _parametersTree
            // 
            resources.ApplyResources(this._parametersTree, "_parametersTree");
            this._parametersTree.BackColor = SystemColors.Window;
            this._parametersTree.BorderStyle = BorderStyle.Fixed3D;
            this._parametersTree.DoNotShrinkColumnsAutomatically = false;
            this._parametersTree.GridLines = true;
            this._parametersTree.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this._parametersTree.HideSelection = false;
            this._parametersTree.ImmediateEdit = true;
            this._parametersTree.Indent = 20;
            this._parametersTree.KeepColumnWidthsAdjusted = false;
            this._parametersTree.Model = null;
            this._parametersTree.MultiSelect = true;
            this._parametersTree.Name = "_parametersTree";
            this._parametersTree.OpenEditOnDblClk = true;
            this._parametersTree.ReadOnly = false;
            this._parametersTree.Scrollable = true;
            this._parametersTree.ShowLines = true;
            this._parametersTree.ShowPlusMinus = true;
            this._parametersTree.ShowRootLines = true;
            // 
            // checkNotInProject
            // 
            resources.ApplyResources(this.checkNotInProject, "checkNotInProject");
            this.checkNotInProject.Name = "checkNotInProject";
            this.checkNotInProject.UseVisualStyleBackColor = true;
            this.checkNotInProject.CheckedChanged += new EventHandler(this.checkNotInProject_CheckedChanged);
            // 
            // ScanControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "ScanControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
