/*
 * Hosts a router tab and a block driver tab that both edit through one GatewayController created
 * with the form. The constructor builds the controls and hands that controller to both pages.
 * Initialize must then supply the gateway node before the form loads, because the Load handler
 * passes that node to the controller. OK checks for errors, asks before saving when errors are
 * found, then saves and closes with DialogResult.OK. Every close stores the window size in
 * OptionsHelper.GatewaySize.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    [AssociatedOnlineHelpTopic("elrevia.chm::/connect_to_local_gateway.htm")]
    public class GatewayConfigForm : Form
    {
        #region fields
        private Button _okButton;
        private Button _cancelButton;
        private ErrorProvider _errorProvider;
        private System.ComponentModel.IContainer components;
        private NetworkModel _networkModel;
        private GatewayNetworkNode _gatewayNetworkNode;
        private TabControl _tabControl;
        private TabPage _routerTabPage;
        private RouterPage _routerPage;
        private TabPage _driverTabPage;
        private BlockDriverPage _driverPage;
        /// <summary>
        /// One shared instance, so edits made on either tab are checked and saved together by a
        /// single Save call.
        /// </summary>
        private GatewayController gatewayController = new GatewayController();
        #endregion

        public GatewayConfigForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the page fields are only created there.
            _driverPage.Initialize(gatewayController);
            _routerPage.Initialize(gatewayController);
        }

        /// <summary>
        /// Only stores the references; call it before the form is shown, since
        /// GatewayConfigForm_Load reads _gatewayNetworkNode.
        /// </summary>
        public void Initialize(NetworkModel networkModel, GatewayNetworkNode gatewayNetworkNode)
        {
            _networkModel = networkModel;
            _gatewayNetworkNode = gatewayNetworkNode;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region FormEvents
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
        
        protected override void OnClosing(CancelEventArgs e)
        {
            // OnClosing runs for OK, Cancel, Escape and the window close box, so the size is kept
            // on every exit path.
            OptionsHelper.GatewaySize = Size;
            base.OnClosing(e);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GatewayConfigForm));
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._driverTabPage = new System.Windows.Forms.TabPage();
            this._routerTabPage = new System.Windows.Forms.TabPage();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._routerPage = new PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig.RouterPage();
            this._driverPage = new PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig.BlockDriverPage();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this._driverTabPage.SuspendLayout();
            this._routerTabPage.SuspendLayout();
            this._tabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            resources.ApplyResources(this._errorProvider, "_errorProvider");
            // 
            // _driverTabPage
            // 
            this._driverTabPage.Controls.Add(this._driverPage);
            resources.ApplyResources(this._driverTabPage, "driverTabPage");
            this._driverTabPage.Name = "driverTabPage";
            this._driverTabPage.UseVisualStyleBackColor = true;
            // 
            // _routerTabPage
            // 
            this._routerTabPage.Controls.Add(this._routerPage);
            resources.ApplyResources(this._routerTabPage, "routerTabPage");
            this._routerTabPage.Name = "routerTabPage";
            this._routerTabPage.UseVisualStyleBackColor = true;
            // 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "tabControl");
            this._tabControl.Controls.Add(this._routerTabPage);
            this._tabControl.Controls.Add(this._driverTabPage);
            this._tabControl.Name = "tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_Selecting);
            // 
            // _routerPage
            // 
            resources.ApplyResources(this._routerPage, "routerPage");
            this._routerPage.Name = "routerPage";
            // 
            // _driverPage
            // 
            resources.ApplyResources(this._driverPage, "driverPage");
            this._driverPage.Name = "driverPage";
            // 
            // GatewayConfigForm
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._tabControl);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GatewayConfigForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.GatewayConfigForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this._driverTabPage.ResumeLayout(false);
            this._routerTabPage.ResumeLayout(false);
            this._routerTabPage.PerformLayout();
            this._tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion


        #region cmd events
        private void _okButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Defaults to Yes so that a configuration without errors is saved without a
                // prompt.
                PromptResult promptAnswer = PromptResult.Yes;
                string message = string.Empty;
                // A true result means problems were found; the user then chooses, with Yes
                // preselected. Answering No leaves the dialog open and nothing saved.
                if (gatewayController.CheckErrors(out message))
                {
                    promptAnswer = SystemInstances.Engine.MessageService.Prompt(Res.ErrorGatewayConfig, PromptChoice.YesNo, PromptResult.Yes);
                }
                if (PromptResult.Yes == promptAnswer)
                {
                    gatewayController.Save();
                    // Setting DialogResult on a modal form closes it.
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception)
            {
                // Any exception from the check, prompt or save lands here; DialogResult stays
                // unset, so the dialog remains open.
                SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
            }
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region TabControlEvents
        private void tabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
        }
        #endregion

        private void GatewayConfigForm_Load(object sender, EventArgs e)
        {
            // The controller is initialized only once; a controller that is already initialized is
            // reused as it is.
            if (!gatewayController.IsInitialized)
            {
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    try
                    {
                        gatewayController.Initialize(_gatewayNetworkNode);
                    }
                    catch
                    {
                        // A failed initialization reports a communication error and closes the
                        // form before the user can edit.
                        SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationError"));
                        Close();
                    }
                }
                finally
                {
                    // Resets the cursor in both the success and the failure path.
                    this.Cursor = Cursors.Default;
                }
            }
        }
    }
}
