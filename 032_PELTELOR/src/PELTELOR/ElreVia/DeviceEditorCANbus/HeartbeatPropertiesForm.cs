/*
 * Edits a list of heartbeat consumers in a modal table. The caller passes the entries to
 * SetFormData before the form is shown. When the form appears, Shown builds the table model from
 * the copied entries. Once the dialog closes, GetFormData hands back that same copied list. OK
 * returns DialogResult.OK, and Cancel returns Cancel through the button's DialogResult.
 */
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    [AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/canopen_manager_dialog.htm")]
    public class HeartbeatPropertiesForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _btCancel;
        private int _iDefaultTime;
        private int _iDefaultNodeID;
        private System.Windows.Forms.Button _btOK;
        private TreeTableView _parametersTree;

        public HeartbeatPropertiesForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the copies made by SetFormData; Shown turns each one into a row, and GetFormData
        /// returns this same list.
        /// </summary>
        private ArrayList _heartbeatConsumer = new ArrayList();

        private HeartbeatSelectModel _model;

        /// <summary>
        /// Each entry's enabled flag, node ID and time are copied into a new object, so the
        /// caller's objects are no longer referenced. Every call appends, so call it once, before
        /// the form is shown.
        /// </summary>
        public void SetFormData(ArrayList consumers, int iDefaultNodeID, int iDefaultTime)
        {
            _iDefaultNodeID = iDefaultNodeID;
            _iDefaultTime = iDefaultTime;
            

            for (Int32 ni = 0; ni < consumers.Count; ni++)
            {
                HeartbeatProperties node = new HeartbeatProperties();
                HeartbeatProperties original = (HeartbeatProperties)consumers[ni];

                node.bEnabled = original.bEnabled;
                node.usNodeID = original.usNodeID;
                node.usHeartbeatTime = original.usHeartbeatTime;

                _heartbeatConsumer.Add(node);

            }
           
        }

        public ArrayList GetFormData()
        {
            return _heartbeatConsumer;
        }

        /// <summary>
        /// The first column gets 20 % of the inner width, and the rest is split evenly. For
        /// example, a width of 504 gives total 500: column 0 is 100, and with three columns the
        /// other two are (500 - 100) / 2 = 200 each.
        /// </summary>
        private void AdjustColumnWidths()
        {
            for (int i = 0; i < _parametersTree.Columns.Count; i++)
            {
                int w;
                int total = _parametersTree.Width - 4;

                if (i == 0)
                {
                    w = (int)((double)total * 0.20);
                }
                else
                {
                    w = (total - (int)((double)total * 0.20)) / (_parametersTree.Columns.Count - 1);
                }

                _parametersTree.Columns[i].Width = w;
            }
        }

        private void HeartbeatPropertiesForm_Shown(object sender, EventArgs e)
        {
            // The model exists only from here on, so rows are built from whatever SetFormData
            // stored before showing.
            _model = new HeartbeatSelectModel(_parametersTree);
            _parametersTree.Model = _model;

            _parametersTree.Focus();

            for (Int32 ni = 0; ni < _heartbeatConsumer.Count; ni++)
            {
                HeartbeatProperties heartbeat = (HeartbeatProperties)_heartbeatConsumer[ni];
                HeartbeatNode node = _model.AddHeartbeatNode(heartbeat);
                // Zero means no default was given, so the node keeps its own.
                if (_iDefaultTime != 0)
                    node.HeartBeatDefault = _iDefaultTime;
                if (_iDefaultNodeID != 0)
                    node.DefaultNodeID = _iDefaultNodeID;
            }
            AdjustColumnWidths();
        }

        private void _btOK_Click(object sender, System.EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Vom Designer generiert
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeartbeatPropertiesForm));
            this._btCancel = new System.Windows.Forms.Button();
            this._btOK = new System.Windows.Forms.Button();
            this._parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _btCancel
            // 
            resources.ApplyResources(this._btCancel, "_btCancel");
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btCancel.Name = "_btCancel";
            // 
            // _btOK
            // 
            resources.ApplyResources(this._btOK, "_btOK");
            this._btOK.Name = "_btOK";
            this._btOK.Click += new System.EventHandler(this._btOK_Click);
            // 
            // _parametersTree
            // 
            resources.ApplyResources(this._parametersTree, "_parametersTree");
            this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
            this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._parametersTree.DoNotShrinkColumnsAutomatically = false;
            this._parametersTree.ForceFocusOnClick = false;
            this._parametersTree.GridLines = true;
            this._parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._parametersTree.HideSelection = false;
            this._parametersTree.ImmediateEdit = true;
            this._parametersTree.Indent = 20;
            this._parametersTree.KeepColumnWidthsAdjusted = false;
            this._parametersTree.Model = null;
            this._parametersTree.MultiSelect = false;
            this._parametersTree.Name = "_parametersTree";
            this._parametersTree.OpenEditOnDblClk = true;
            this._parametersTree.ReadOnly = false;
            this._parametersTree.Scrollable = true;
            this._parametersTree.ShowLines = true;
            this._parametersTree.ShowPlusMinus = true;
            this._parametersTree.ShowRootLines = true;
            // 
            // HeartbeatPropertiesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this._parametersTree);
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._btOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HeartbeatPropertiesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Shown += new System.EventHandler(this.HeartbeatPropertiesForm_Shown);
            this.ResumeLayout(false);
        }
        #endregion Vom Designer generiert
    }
}
