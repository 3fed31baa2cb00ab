/*
 * A dialog that lists COM port, UDP and shared-memory drivers in a tree and lets the user pick one
 * that no router uses yet. The caller sets DriverManager and calls DisplayDrivers before showing
 * the form. On each selection change the form asks the GatewayController whether the driver is
 * already assigned to a router. Only a free driver is stored in SelectedDriver and enables OK, and
 * the OK and Cancel buttons close the dialog with their preset DialogResult.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using TD.SandBar;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{

    [AssociatedOnlineHelpTopic("elrevia.chm::/connect_to_local_gateway.htm")]
    public class SelectDriverForm : Form
    {
        #region Fields

        DriverTreeTableModel _model;
        /// <summary>
        /// Holds the last free driver the user selected. It is not cleared when the selection moves
        /// to an in-use driver or a non-driver node; OK is disabled in those cases.
        /// </summary>
        ICmpBlkDrv _selectedDriver;
        GatewayController _driverManager;

        #endregion

        #region Properties
        public GatewayController DriverManager
        {
            get { return _driverManager; }
            set { _driverManager = value; }
        }

        internal ICmpBlkDrv SelectedDriver
        {
            get { return _selectedDriver; }
            set { _selectedDriver = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// OK starts disabled until a free driver is selected.
        /// </summary>
        internal SelectDriverForm()
        {
            InitializeComponent();
            CenterToParent();
            _okButton.Enabled = false;
        }

        #endregion

        #region Methods
        internal void DisplayDrivers(List<ComPortDrv> comPorts, List<UdpDrv> udpDrivers, List<ShmDrv> shmDrivers)
        {
            _model = new DriverTreeTableModel();
            _model.DisplayDrivers(comPorts, udpDrivers, shmDrivers);

            driverTreeTableView.Model = _model;
            driverTreeTableView.ExpandAll();
        }

        #endregion

        /// <summary>
        /// Non-driver nodes and empty selections clear the message and disable OK. A driver that
        /// FindDriverAssignedToRouter maps to a router shows the in-use message and disables OK. A
        /// free driver becomes SelectedDriver and enables OK.
        /// </summary>
        void driverTreeTableView_SelectionChanged(object sender, System.EventArgs e)
        {
            ITreeTableNode node = GetSelectedNode();

            if (node != null && node is IBlockDriverNode)
            {
                IBlockDriverNode driverNode = node as IBlockDriverNode;
                if (driverNode != null)
                {
                    driverTreeTableView.GetColumnRenderer(0);
                    CmpRouterInstance router = _driverManager.FindDriverAssignedToRouter(driverNode.Driver);

                    if (router == null)
                    {
                        SelectedDriver = driverNode.Driver;

                        messagesTextBox.Text = string.Empty;
                        errorProvider.SetError(messagesTextBox, string.Empty);
                        _okButton.Enabled = true;
                    }
                    else
                    {
                        messagesTextBox.Text = Res.ErrorDriverInUse;
                        // A non-empty error string makes the ErrorProvider show its icon next to
                        // the message box; an empty string clears it.
                        errorProvider.SetError(messagesTextBox, " ");
                        _okButton.Enabled = false;
                    }
                }
            }
            else
            {
                messagesTextBox.Text = string.Empty;
                errorProvider.SetError(messagesTextBox, string.Empty);
                _okButton.Enabled = false;
            }
        }

        /// <summary>
        /// MultiSelect is on for this tree, so when several nodes are selected only the first is
        /// used.
        /// </summary>
        ITreeTableNode GetSelectedNode()
        {
            var selectedNodes = driverTreeTableView.SelectedNodes;
            if (selectedNodes.Count > 0)
            {
                TreeTableViewNode viewNode = selectedNodes[0];
                ITreeTableNode node = driverTreeTableView.GetModelNode(viewNode);
                return node;
            }
            return null;
        }

        #region Designer

        System.ComponentModel.IContainer components;
        System.Windows.Forms.Button _cancelButton;
        System.Windows.Forms.Button _okButton;
        TreeTableView driverTreeTableView;
        System.Windows.Forms.ErrorProvider errorProvider;
        System.Windows.Forms.TextBox messagesTextBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDriverForm));
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this.driverTreeTableView = new TreeTableView();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.messagesTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Name = "_okButton";
            // 
            // driverTreeTableView
            // 
            this.driverTreeTableView.BackColor = System.Drawing.SystemColors.Window;
            this.driverTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.driverTreeTableView.DoNotShrinkColumnsAutomatically = false;
            this.driverTreeTableView.GridLines = false;
            this.driverTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.driverTreeTableView.HideSelection = true;
            this.errorProvider.SetIconAlignment(this.driverTreeTableView, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("driverTreeTableView.IconAlignment"))));
            this.driverTreeTableView.ImmediateEdit = false;
            this.driverTreeTableView.Indent = 20;
            this.driverTreeTableView.KeepColumnWidthsAdjusted = true;
            resources.ApplyResources(this.driverTreeTableView, "driverTreeTableView");
            this.driverTreeTableView.Model = null;
            this.driverTreeTableView.MultiSelect = true;
            this.driverTreeTableView.Name = "driverTreeTableView";
            this.driverTreeTableView.OpenEditOnDblClk = false;
            this.driverTreeTableView.ReadOnly = false;
            this.driverTreeTableView.Scrollable = true;
            this.driverTreeTableView.ShowLines = true;
            this.driverTreeTableView.ShowPlusMinus = true;
            this.driverTreeTableView.ShowRootLines = true;
            this.driverTreeTableView.SelectionChanged += new System.EventHandler(this.driverTreeTableView_SelectionChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // messagesTextBox
            // 
            this.messagesTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.messagesTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.errorProvider.SetIconAlignment(this.messagesTextBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("messagesTextBox.IconAlignment"))));
            resources.ApplyResources(this.messagesTextBox, "messagesTextBox");
            this.messagesTextBox.Name = "messagesTextBox";
            // 
            // SelectDriverForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.messagesTextBox);
            this.Controls.Add(this.driverTreeTableView);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Name = "SelectDriverForm";
            this.ShowIcon = false;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
