/*
 * Wizard page for creating a unit conversion object: a label and a name text box laid out from
 * resources, with validation that accepts every input.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LibManObject;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.UnitConversionObject
{
	public class UnitConversionWizardPage : System.Windows.Forms.UserControl, IValidateableControl
	{
		private System.Windows.Forms.Label			_nameLabel;
		private System.Windows.Forms.TextBox		_nameTextBox;
		ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

		private System.ComponentModel.Container components = null;

        public UnitConversionWizardPage()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Lets the factory hand the name text box to the framework separately from the page.
        /// </summary>
        internal Control ObjectNameControl
		{
			get { return _nameTextBox; }
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				    components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UnitConversionWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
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
			// VisualWizardPage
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
			this.Name = "VisualWizardPage";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}
		#region IValidateableControl Members

		/// <summary>
		/// Always returns true and leaves both ref arguments unchanged, so this page never stops
		/// the wizard.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			return true;
		}

		#endregion
	}
}
