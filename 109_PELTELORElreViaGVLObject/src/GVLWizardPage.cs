/*
 * Builds a WinForms page with one name text box and its label, with all layout and text read from
 * the resources in InitializeComponent. Validate trims the entered name and accepts it only if
 * Common.CheckIdentifier scans it as an identifier. Otherwise it reports a resource message and
 * points at the text box. Initialize stores a flag that GetOnlineHelpUrl later reads to choose
 * between two help pages, so it must run before help is requested for the choice to take effect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.GVLObject {
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// WizardPage for Global Variable Lists
	/// </summary>
	public class GVLWizardPage : UserControl,IValidateableControl,IHasAssociatedOnlineHelpTopic {

		/// <summary>
		/// Written only by Initialize; while it stays false, the GVL editor help page is returned.
		/// </summary>
		private bool _bVarPersistent;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.Label _nameLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//---------- construction ---------------------------------------

		public GVLWizardPage() {
			InitializeComponent();
		}

		//----------------- properties ----------------------------------

		public void Initialize(bool bVarPersistent) {
			_bVarPersistent = bVarPersistent;
		}

		/// <summary>
		/// Returns the name control.
		/// </summary>
		public Control ObjectNameControl {
			// Factories hand this text box out so callers can measure label widths against it.
			get { return _nameTextBox; }
		}


		//------------------ operations ----------------------------------

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GVLWizardPage));
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this._nameLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _nameTextBox
			// 
			this._nameTextBox.AccessibleDescription = resources.GetString("_nameTextBox.AccessibleDescription");
			this._nameTextBox.AccessibleName = resources.GetString("_nameTextBox.AccessibleName");
			this._nameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_nameTextBox.Anchor")));
			this._nameTextBox.AutoSize = ((bool)(resources.GetObject("_nameTextBox.AutoSize")));
			this._nameTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_nameTextBox.BackgroundImage")));
			this._nameTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_nameTextBox.Dock")));
			this._nameTextBox.Enabled = ((bool)(resources.GetObject("_nameTextBox.Enabled")));
			this._nameTextBox.Font = ((System.Drawing.Font)(resources.GetObject("_nameTextBox.Font")));
			this._nameTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_nameTextBox.ImeMode")));
			this._nameTextBox.Location = ((System.Drawing.Point)(resources.GetObject("_nameTextBox.Location")));
			this._nameTextBox.MaxLength = ((int)(resources.GetObject("_nameTextBox.MaxLength")));
			this._nameTextBox.Multiline = ((bool)(resources.GetObject("_nameTextBox.Multiline")));
			this._nameTextBox.Name = "_nameTextBox";
			this._nameTextBox.PasswordChar = ((char)(resources.GetObject("_nameTextBox.PasswordChar")));
			this._nameTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_nameTextBox.RightToLeft")));
			this._nameTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("_nameTextBox.ScrollBars")));
			this._nameTextBox.Size = ((System.Drawing.Size)(resources.GetObject("_nameTextBox.Size")));
			this._nameTextBox.TabIndex = ((int)(resources.GetObject("_nameTextBox.TabIndex")));
			this._nameTextBox.Text = resources.GetString("_nameTextBox.Text");
			this._nameTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("_nameTextBox.TextAlign")));
			this._nameTextBox.Visible = ((bool)(resources.GetObject("_nameTextBox.Visible")));
			this._nameTextBox.WordWrap = ((bool)(resources.GetObject("_nameTextBox.WordWrap")));
			// 
			// _nameLabel
			// 
			this._nameLabel.AccessibleDescription = resources.GetString("_nameLabel.AccessibleDescription");
			this._nameLabel.AccessibleName = resources.GetString("_nameLabel.AccessibleName");
			this._nameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_nameLabel.Anchor")));
			this._nameLabel.AutoSize = ((bool)(resources.GetObject("_nameLabel.AutoSize")));
			this._nameLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_nameLabel.Dock")));
			this._nameLabel.Enabled = ((bool)(resources.GetObject("_nameLabel.Enabled")));
			this._nameLabel.Font = ((System.Drawing.Font)(resources.GetObject("_nameLabel.Font")));
			this._nameLabel.Image = ((System.Drawing.Image)(resources.GetObject("_nameLabel.Image")));
			this._nameLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_nameLabel.ImageAlign")));
			this._nameLabel.ImageIndex = ((int)(resources.GetObject("_nameLabel.ImageIndex")));
			this._nameLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_nameLabel.ImeMode")));
			this._nameLabel.Location = ((System.Drawing.Point)(resources.GetObject("_nameLabel.Location")));
			this._nameLabel.Name = "_nameLabel";
			this._nameLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_nameLabel.RightToLeft")));
			this._nameLabel.Size = ((System.Drawing.Size)(resources.GetObject("_nameLabel.Size")));
			this._nameLabel.TabIndex = ((int)(resources.GetObject("_nameLabel.TabIndex")));
			this._nameLabel.Text = resources.GetString("_nameLabel.Text");
			this._nameLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_nameLabel.TextAlign")));
			this._nameLabel.Visible = ((bool)(resources.GetObject("_nameLabel.Visible")));
			// 
			// GVLWizardPage
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "GVLWizardPage";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}
		#endregion

		#region IValidateableControl implementation

		public bool Validate(ref string stMessage, ref Control failedControl) {
			// Only the trimmed copy is checked; the text box itself keeps any surrounding spaces.
			string stName = _nameTextBox.Text.Trim();
			// Both ref outputs are written only on failure, so on success the caller's values are
			// left as they were.
			if (!Common.CheckIdentifier(stName)) {
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}
			return true;
		}
		#endregion


		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword() {
			return null;
		}

		public string GetOnlineHelpUrl() {
			
			string stOnlineHelpUrl="core.gvleditor.editor.chm::/core_gvleditor_editor_home.htm";
			
			// The persistent flag replaces the default help page with the remanent variables page.
			if (_bVarPersistent)
				stOnlineHelpUrl="core.languagemodelmanager.decl.chm::/Remanent_variables_RETAIN_PERSISTENT.htm";
			
			return stOnlineHelpUrl;
		}

		#endregion
	}
}
