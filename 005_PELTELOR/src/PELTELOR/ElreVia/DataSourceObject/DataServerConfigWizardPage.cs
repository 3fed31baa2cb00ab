/*
 * A Windows Forms user control with one label and one text box. Every text, layout and appearance
 * property of both children and of the control itself is read from the resource set tied to this
 * class, so a localized resource set can change wording, size and position.
 * DataServerObjectFactory builds one instance and exposes both the page and its text box.
 * ObjectNameControl and NameControl both return that same text box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DataSourceObject {
	/// <summary>
	/// The attribute ties the page to the help-topic path given as its argument.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Data_Server.htm")]
	public class DataServerConfigWizardPage : UserControl {
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.ComponentModel.IContainer _components;
		ResourceManager _resourceMgr = new ResourceManager (typeof(Strings));
		public DataServerConfigWizardPage () {
			// The text box returned by ObjectNameControl and NameControl exists only once this
			// call has created it.
			InitializeComponent ();
		}
		
		#region Properties
		/// <summary>
		/// Internal accessor for the same text box that the public NameControl returns.
		/// </summary>
		internal Control ObjectNameControl { get { return _nameTextBox; } }
		#endregion Properties

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on explicit disposal; when called from a
			// finalizer (disposing false), only the base cleanup runs.
			if( disposing )
			{
				// _components is checked because no container may have been created for it.
				if (_components != null)
					_components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		 
		#region Component Designer generated code
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
		}
		private void InitializeComponent () {
			// Lookups are keyed to this class's type. A missing entry read into a value-typed
			// property such as AutoSize, TabIndex or Enabled makes the unboxing cast throw, which
			// fails the constructor. Reference-typed properties such as Font or Image take null
			// instead.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DataServerConfigWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			// Layout is suspended while the many size, dock and anchor values below are applied
			// one by one, so no layout pass runs on half-set values.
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
			// DataServerConfigWizardPage
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			// The order of these two Add calls fixes the z-order of the children: the text box
			// gets index 0 and the label index 1.
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "DataServerConfigWizardPage";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));

			// Passing false lifts the suspension without forcing an immediate layout pass.
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Public accessor used by DataServerObjectFactory.ObjectNameControl; it returns the text
		/// box, not the label.
		/// </summary>
		public Control NameControl { get { return _nameTextBox; } }
	}
}
