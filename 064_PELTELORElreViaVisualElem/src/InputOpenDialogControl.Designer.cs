namespace PELTELOR.ElreVia.VisualElem
{
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class InputOpenDialogControl
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputOpenDialogControl));
            this._pnConfiguration = new System.Windows.Forms.Panel();
            this._lblUpdate3 = new System.Windows.Forms.Label();
            this._lblUpdateInOut = new System.Windows.Forms.Label();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this._lblUpdate2 = new System.Windows.Forms.Label();
            this._lblUpdateOutput = new System.Windows.Forms.Label();
            this._resultTable = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._lblUpdate = new System.Windows.Forms.Label();
            this._parameterTable = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._lbDialog = new System.Windows.Forms.Label();
            this._cbDialog = new System.Windows.Forms.ComboBox();
            this._pnConfiguration.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pnConfiguration
            // 
            this._pnConfiguration.Controls.Add(this._lblUpdate3);
            this._pnConfiguration.Controls.Add(this._lblUpdateInOut);
            this._pnConfiguration.Controls.Add(this._lblUpdate2);
            this._pnConfiguration.Controls.Add(this._lblUpdateOutput);
            this._pnConfiguration.Controls.Add(this._resultTable);
            this._pnConfiguration.Controls.Add(this._lblUpdate);
            this._pnConfiguration.Controls.Add(this._parameterTable);
            this._pnConfiguration.Controls.Add(this._lbDialog);
            this._pnConfiguration.Controls.Add(this._cbDialog);
            resources.ApplyResources(this._pnConfiguration, "_pnConfiguration");
            this._pnConfiguration.Name = "_pnConfiguration";
            // 
            // _lblUpdate3
            // 
            resources.ApplyResources(this._lblUpdate3, "_lblUpdate3");
            this._lblUpdate3.Name = "_lblUpdate3";
            // 
            // _lblUpdateInOut
            // 
            resources.ApplyResources(this._lblUpdateInOut, "_lblUpdateInOut");
            this._lblUpdateInOut.ImageList = this.imageList1;
            this._lblUpdateInOut.Name = "_lblUpdateInOut";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.Tag = "0";
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "VarInOutDialog.ico");
            this.imageList1.Images.SetKeyName(1, "VarOutputSmall.ico");
            // 
            // _lblUpdate2
            // 
            resources.ApplyResources(this._lblUpdate2, "_lblUpdate2");
            this._lblUpdate2.Name = "_lblUpdate2";
            // 
            // _lblUpdateOutput
            // 
            resources.ApplyResources(this._lblUpdateOutput, "_lblUpdateOutput");
            this._lblUpdateOutput.ImageList = this.imageList1;
            this._lblUpdateOutput.Name = "_lblUpdateOutput";
            // 
            // _resultTable
            // 
            resources.ApplyResources(this._resultTable, "_resultTable");
            this._resultTable.BackColor = System.Drawing.SystemColors.Window;
            this._resultTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._resultTable.DoNotShrinkColumnsAutomatically = false;
            this._resultTable.GridLines = true;
            this._resultTable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._resultTable.HideSelection = false;
            this._resultTable.ImmediateEdit = false;
            this._resultTable.Indent = 20;
            this._resultTable.KeepColumnWidthsAdjusted = false;
            this._resultTable.Model = null;
            this._resultTable.MultiSelect = true;
            this._resultTable.Name = "_resultTable";
            this._resultTable.OpenEditOnDblClk = false;
            this._resultTable.ReadOnly = false;
            this._resultTable.Scrollable = true;
            this._resultTable.ShowLines = false;
            this._resultTable.ShowPlusMinus = false;
            this._resultTable.ShowRootLines = false;
            // 
            // _lblUpdate
            // 
            resources.ApplyResources(this._lblUpdate, "_lblUpdate");
            this._lblUpdate.Name = "_lblUpdate";
            // 
            // _parameterTable
            // 
            resources.ApplyResources(this._parameterTable, "_parameterTable");
            this._parameterTable.BackColor = System.Drawing.SystemColors.Window;
            this._parameterTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._parameterTable.DoNotShrinkColumnsAutomatically = false;
            this._parameterTable.GridLines = true;
            this._parameterTable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._parameterTable.HideSelection = false;
            this._parameterTable.ImmediateEdit = false;
            this._parameterTable.Indent = 20;
            this._parameterTable.KeepColumnWidthsAdjusted = true;
            this._parameterTable.Model = null;
            this._parameterTable.MultiSelect = true;
            this._parameterTable.Name = "_parameterTable";
            this._parameterTable.OpenEditOnDblClk = true;
            this._parameterTable.ReadOnly = false;
            this._parameterTable.Scrollable = true;
            this._parameterTable.ShowLines = false;
            this._parameterTable.ShowPlusMinus = false;
            this._parameterTable.ShowRootLines = false;
            this._parameterTable.BeforeEdit += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parameterTable_BeforeEdit);
            this._parameterTable.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parameterTable_AfterEditAccepted);
            // 
            // _lbDialog
            // 
            resources.ApplyResources(this._lbDialog, "_lbDialog");
            this._lbDialog.Name = "_lbDialog";
            // 
            // _cbDialog
            // 
            resources.ApplyResources(this._cbDialog, "_cbDialog");
            this._cbDialog.FormattingEnabled = true;
            this._cbDialog.Name = "_cbDialog";
            this._cbDialog.SelectedIndexChanged += new System.EventHandler(this._cbDialog_SelectedIndexChanged);
            // 
            // InputOpenDialogControl
            // 
            this.Controls.Add(this._pnConfiguration);
            this.Name = "InputOpenDialogControl";
            resources.ApplyResources(this, "$this");
            this._pnConfiguration.ResumeLayout(false);
            this._pnConfiguration.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Panel _pnConfiguration;
        private ComboBox _cbDialog;

        private Label _lblUpdate;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _parameterTable;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _resultTable;
        private Label _lbDialog;
        private PELTELOR.ElreVia.IECTextEditor.ISingleLineIECTextEditor _iecTextEditor;
        private System.Guid _gdCallingObject;
        private int _nProjectHandle;
        private int[] _iColWidths;
        private string _stPrevDialog;
        private Label _lblUpdateInOut;
        private ImageList imageList1;
        private IContainer components;
        private Label _lblUpdateOutput;
        private Label _lblUpdate3;
        private Label _lblUpdate2;
    }
}
