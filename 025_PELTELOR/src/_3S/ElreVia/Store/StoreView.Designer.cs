namespace PELTELOR.ElreVia.Store
{
    partial class StoreView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.Panel panel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StoreView));
            this._webBrowser = new System.Windows.Forms.WebBrowser();
            this._toolBar = new TD.SandBar.ToolBar();
            this._backButton = new TD.SandBar.ButtonItem();
            this._forwardButton = new TD.SandBar.ButtonItem();
            this._homeButton = new TD.SandBar.ButtonItem();
            this._blankLabel = new TD.SandBar.LabelItem();
            this._infoButton = new TD.SandBar.ButtonItem();
            panel1 = new System.Windows.Forms.Panel();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(this._webBrowser);
            panel1.Controls.Add(this._toolBar);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // _webBrowser
            // 
            resources.ApplyResources(this._webBrowser, "_webBrowser");
            this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._webBrowser.Name = "_webBrowser";
            this._webBrowser.ScriptErrorsSuppressed = true;
            // 
            // _toolBar
            // 
            resources.ApplyResources(this._toolBar, "toolBar1");
            this._toolBar.Guid = new System.Guid("7cfb03f0-d2e0-4e83-9395-dd3f38fd7a21");
            this._toolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._backButton,
            this._forwardButton,
            this._homeButton,
            this._blankLabel,
            this._infoButton});
            this._toolBar.Name = "toolBar1";
            this._toolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
            // 
            // _backButton
            // 
            this._backButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_backButton.Icon")));
            resources.ApplyResources(this._backButton, "_backButton");
            this._backButton.Activate += new System.EventHandler(this.BackButtonClicked);
            // 
            // _forwardButton
            // 
            this._forwardButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_forwardButton.Icon")));
            resources.ApplyResources(this._forwardButton, "_forwardButton");
            this._forwardButton.Activate += new System.EventHandler(this.ForwardButtonClicked);
            // 
            // _homeButton
            // 
            this._homeButton.BeginGroup = true;
            this._homeButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_homeButton.Icon")));
            resources.ApplyResources(this._homeButton, "_homeButton");
            this._homeButton.Activate += new System.EventHandler(this.HomeButtonClicked);
            // 
            // _blankLabel
            // 
            this._blankLabel.Stretch = true;
            this._blankLabel.Text = "";
            // 
            // _infoButton
            // 
            this._infoButton.Visible = false;
            this._infoButton.ForeColor = System.Drawing.Color.Blue;
            this._infoButton.Icon = ((System.Drawing.Icon)(resources.GetObject("Info.Icon")));
            resources.ApplyResources(this._infoButton, "_infoButton");
            this._infoButton.Activate += new System.EventHandler(this.InfoButtonClicked);
            // 
            // StoreView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(panel1);
            this.Name = "StoreView";
            panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.WebBrowser _webBrowser;
        private TD.SandBar.ToolBar _toolBar;
        private TD.SandBar.ButtonItem _backButton;
        private TD.SandBar.ButtonItem _forwardButton;
        private TD.SandBar.ButtonItem _homeButton;
        private TD.SandBar.LabelItem _blankLabel;
        private TD.SandBar.ButtonItem _infoButton;
    }
}
