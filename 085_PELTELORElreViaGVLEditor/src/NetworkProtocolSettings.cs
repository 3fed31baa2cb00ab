/*
 * Modal dialog that lists network variable parameters in a tree table for editing. Edits go
 * through NetVarParameterModel's nodes straight into the passed parameter objects, so the caller
 * sees them as they are made. OK only sets the result to OK and closes, and Cancel sets Cancel
 * without restoring earlier values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.GVLEditor
{
    [AssociatedOnlineHelpTopic("core.frame.overview.chm::/network_variables.htm")]
    public class NetworkProtocolSettings : System.Windows.Forms.Form
    {
        private TreeTableView _treeTableView;
        private Button _buttonOK;
        private Button _buttonCancel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        INetVarParameter[] _nwParams;
        NetVarParameterModel _model;
        
        public NetworkProtocolSettings(INetVarParameter[] parameter)
        {
            // The controls must exist before the model is attached, and the model is attached to
            // the view before Refill adds the rows.
            InitializeComponent();
            _nwParams = parameter;
            _model = new NetVarParameterModel(_nwParams);
            _treeTableView.Model = _model;
            _model.Refill();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkProtocolSettings));
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._buttonOK = new System.Windows.Forms.Button();
            this._buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _treeTableView
            // 
            this._treeTableView.AccessibleDescription = null;
            this._treeTableView.AccessibleName = null;
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BackgroundImage = null;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.Font = null;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = true;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = false;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = true;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowPlusMinus = false;
            this._treeTableView.ShowRootLines = false;
            // 
            // _buttonOK
            // 
            this._buttonOK.AccessibleDescription = null;
            this._buttonOK.AccessibleName = null;
            resources.ApplyResources(this._buttonOK, "_buttonOK");
            this._buttonOK.BackgroundImage = null;
            this._buttonOK.Font = null;
            this._buttonOK.Name = "_buttonOK";
            this._buttonOK.Click += new System.EventHandler(this._buttonOK_Click);
            // 
            // _buttonCancel
            // 
            this._buttonCancel.AccessibleDescription = null;
            this._buttonCancel.AccessibleName = null;
            resources.ApplyResources(this._buttonCancel, "_buttonCancel");
            this._buttonCancel.BackgroundImage = null;
            this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonCancel.Font = null;
            this._buttonCancel.Name = "_buttonCancel";
            // 
            // NetworkProtocolSettings
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this._buttonCancel);
            this.Controls.Add(this._buttonOK);
            this.Controls.Add(this._treeTableView);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetworkProtocolSettings";
            this.ShowIcon = false;
            this.ResumeLayout(false);

        }
        #endregion

        private void _buttonOK_Click(object sender, EventArgs e)
        {            
            // Setting DialogResult and closing ends ShowDialog with OK; the Cancel button does the
            // same with Cancel through its DialogResult property.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

    }
}
