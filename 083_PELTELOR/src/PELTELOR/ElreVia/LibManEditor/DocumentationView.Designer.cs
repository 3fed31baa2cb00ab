namespace PELTELOR.ElreVia.LibManEditor
{
	partial class DocumentationView
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentationView));
			this._webBrowser = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// _webBrowser
			// 
			this._webBrowser.AllowNavigation = false;
			this._webBrowser.AllowWebBrowserDrop = false;
			resources.ApplyResources(this._webBrowser, "_webBrowser");
			this._webBrowser.IsWebBrowserContextMenuEnabled = false;
			this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this._webBrowser.Name = "_webBrowser";
			this._webBrowser.WebBrowserShortcutsEnabled = false;
			// 
			// DocumentationView
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._webBrowser);
			this.Name = "DocumentationView";
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.WebBrowser _webBrowser;
	}
}
