/*
 * Edits library build settings (title, company, version, namespace) and one code-generation
 * checkbox, mirroring them into a BuildOptionsProvider. Provider must be assigned before Reload,
 * which copies the provider's values into the controls while _bDuringReload keeps the change
 * handlers from writing them straight back. After that, each edit goes to the provider at once.
 * The version text is parsed first; when parsing fails, an error icon is set, which GetError later
 * reports, and the provider is not updated.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.SFCObject
{
	public class BuildControl : System.Windows.Forms.UserControl
	{
		public BuildControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only the version box is checked. A non-empty error text set by OnTextChanged becomes the
		/// message and the box becomes the failed control, and true means the settings are invalid.
		/// On false, both ref arguments are left untouched.
		/// </summary>
		public bool GetError(ref string stMessage, ref Control failedControl)
		{
			string stError = _errorProvider.GetError (_versionTextBox);
			if (stError != null && stError.Length > 0)
			{
				stMessage = stError;
				failedControl = _versionTextBox;
				return true;
			}
			return false;
		}

		public BuildOptionsProvider Provider
		{
			get
			{
				return _provider;
			}
			set
			{
				_provider = value;
			}
		}
		
		

		public void Reload()
		{
			try
			{
				// Setting Text and Checked below raises TextChanged and CheckedChanged; this flag
				// makes those handlers ignore the events, and the finally block clears it even if
				// a provider getter throws.
				_bDuringReload = true;
				_titleTextBox.Text = _provider.LibTitle;
				_companyTextBox.Text = _provider.LibCompany;
				_versionTextBox.Text = _provider.LibVersion;
				_defaultNamespaceTextBox.Text = _provider.LibNamespace;
				_checkBoxCalcActiveTransOnly.Checked = _provider.CalcActiveTransOnly;

				// Nothing here makes the group visible again, so once hidden it stays hidden on
				// later reloads.
				if (Common.UseSimpleLibraryHandling)
				{ // hide all these things
					_groupBoxSFCLibrary.Visible = false;
				}
			}
			finally
			{
				_bDuringReload = false;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region handlers

		private void OnTextChanged(object sender, EventArgs e)
		{
			if (!_bDuringReload)
			{
				if (sender == _titleTextBox)
				{
					_provider.LibTitle = _titleTextBox.Text;
				}
				else if (sender == _companyTextBox)
				{
					_provider.LibCompany = _companyTextBox.Text;
				}
				else if (sender == _versionTextBox)
				{
					// The provider only receives a version that parsed, stored in the form
					// produced by the parsed version's ToString rather than the raw text; a parse
					// failure returns early and leaves the provider's previous version in place.
					IVersion libVersion = null;
					try
					{
						libVersion = Common.StringToVersion(_versionTextBox.Text);
						_errorProvider.SetError(_versionTextBox, null);
					}
					catch (Exception exception)
					{
						_errorProvider.SetError(_versionTextBox, exception.Message);
						return;
					}
					_provider.LibVersion = libVersion.ToString();
				}
				else if (sender == _defaultNamespaceTextBox)
				{
					_provider.LibNamespace = _defaultNamespaceTextBox.Text;
				}
			}

		}

		private void OnCheckedChanged(object sender, EventArgs e)
		{
			if (!_bDuringReload)
			{
				if (sender == _checkBoxCalcActiveTransOnly)
				{
					_provider.CalcActiveTransOnly = _checkBoxCalcActiveTransOnly.Checked;
				}
			}
		}

		#endregion
		#region members
		private ErrorProvider _errorProvider;
		private GroupBox _groupBoxSFCLibrary;
		private TextBox _companyTextBox;
		private TextBox _titleTextBox;
		private Label _defaultNamespaceLabel;
		private TextBox _versionTextBox;
		private Label _versionLabel;
		private TextBox _defaultNamespaceTextBox;
		private Label _titleLabel;
		private Label _companyLabel;
		private GroupBox _groupBoxCodeGeneration;
		private bool _bDuringReload = false;
		private BuildOptionsProvider _provider = null;
		private CheckBox _checkBoxCalcActiveTransOnly;
		private System.ComponentModel.IContainer components;
		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuildControl));
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._groupBoxSFCLibrary = new System.Windows.Forms.GroupBox();
			this._companyTextBox = new System.Windows.Forms.TextBox();
			this._titleTextBox = new System.Windows.Forms.TextBox();
			this._defaultNamespaceLabel = new System.Windows.Forms.Label();
			this._versionTextBox = new System.Windows.Forms.TextBox();
			this._versionLabel = new System.Windows.Forms.Label();
			this._defaultNamespaceTextBox = new System.Windows.Forms.TextBox();
			this._titleLabel = new System.Windows.Forms.Label();
			this._companyLabel = new System.Windows.Forms.Label();
			this._groupBoxCodeGeneration = new System.Windows.Forms.GroupBox();
			this._checkBoxCalcActiveTransOnly = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this._groupBoxSFCLibrary.SuspendLayout();
			this._groupBoxCodeGeneration.SuspendLayout();
			this.SuspendLayout();
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			// 
			// _groupBoxSFCLibrary
			// 
			resources.ApplyResources(this._groupBoxSFCLibrary, "_groupBoxSFCLibrary");
			this._groupBoxSFCLibrary.Controls.Add(this._companyTextBox);
			this._groupBoxSFCLibrary.Controls.Add(this._titleTextBox);
			this._groupBoxSFCLibrary.Controls.Add(this._defaultNamespaceLabel);
			this._groupBoxSFCLibrary.Controls.Add(this._versionTextBox);
			this._groupBoxSFCLibrary.Controls.Add(this._versionLabel);
			this._groupBoxSFCLibrary.Controls.Add(this._defaultNamespaceTextBox);
			this._groupBoxSFCLibrary.Controls.Add(this._titleLabel);
			this._groupBoxSFCLibrary.Controls.Add(this._companyLabel);
			this._groupBoxSFCLibrary.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBoxSFCLibrary.Name = "_groupBoxSFCLibrary";
			this._groupBoxSFCLibrary.TabStop = false;
			// 
			// _companyTextBox
			// 
			resources.ApplyResources(this._companyTextBox, "_companyTextBox");
			this._companyTextBox.Name = "_companyTextBox";
			this._companyTextBox.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// _titleTextBox
			// 
			resources.ApplyResources(this._titleTextBox, "_titleTextBox");
			this._titleTextBox.Name = "_titleTextBox";
			this._titleTextBox.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// _defaultNamespaceLabel
			// 
			resources.ApplyResources(this._defaultNamespaceLabel, "_defaultNamespaceLabel");
			this._defaultNamespaceLabel.Name = "_defaultNamespaceLabel";
			// 
			// _versionTextBox
			// 
			resources.ApplyResources(this._versionTextBox, "_versionTextBox");
			this._versionTextBox.Name = "_versionTextBox";
			this._versionTextBox.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// _versionLabel
			// 
			resources.ApplyResources(this._versionLabel, "_versionLabel");
			this._versionLabel.Name = "_versionLabel";
			// 
			// _defaultNamespaceTextBox
			// 
			resources.ApplyResources(this._defaultNamespaceTextBox, "_defaultNamespaceTextBox");
			this._defaultNamespaceTextBox.Name = "_defaultNamespaceTextBox";
			this._defaultNamespaceTextBox.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// _titleLabel
			// 
			resources.ApplyResources(this._titleLabel, "_titleLabel");
			this._titleLabel.Name = "_titleLabel";
			// 
			// _companyLabel
			// 
			resources.ApplyResources(this._companyLabel, "_companyLabel");
			this._companyLabel.Name = "_companyLabel";
			// 
			// _groupBoxCodeGeneration
			// 
			resources.ApplyResources(this._groupBoxCodeGeneration, "_groupBoxCodeGeneration");
			this._groupBoxCodeGeneration.Controls.Add(this._checkBoxCalcActiveTransOnly);
			this._groupBoxCodeGeneration.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBoxCodeGeneration.Name = "_groupBoxCodeGeneration";
			this._groupBoxCodeGeneration.TabStop = false;
			// 
			// _checkBoxCalcActiveTransOnly
			// 
			resources.ApplyResources(this._checkBoxCalcActiveTransOnly, "_checkBoxCalcActiveTransOnly");
			this._checkBoxCalcActiveTransOnly.Name = "_checkBoxCalcActiveTransOnly";
			this._checkBoxCalcActiveTransOnly.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
			// 
			// BuildControl
			// 
			this.Controls.Add(this._groupBoxCodeGeneration);
			this.Controls.Add(this._groupBoxSFCLibrary);
			this.Name = "BuildControl";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this._groupBoxSFCLibrary.ResumeLayout(false);
			this._groupBoxSFCLibrary.PerformLayout();
			this._groupBoxCodeGeneration.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}

}
