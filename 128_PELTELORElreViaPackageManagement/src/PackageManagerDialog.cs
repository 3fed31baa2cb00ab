using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	/// <summary> The package management UI embedded in a dialog.
	/// </summary>
	public class PackageManagerDialog : System.Windows.Forms.Form
	{
		private Font						_boldFont;
		private PackageManagerControl		_maintainControl;
		private InstallationMode			_mode;
		/// <summary>
		/// Defaults to shown; the parameterless and mode-only constructors keep this value.
		/// </summary>
		private bool						_storeConntrolVisiblity = true;
		private System.Windows.Forms.Panel	_panel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container			components = null;

		/// <summary> Constructs a dialog for package management. </summary>
		/// 
		public PackageManagerDialog()
		{
			InitializeComponent();
			// Created after InitializeComponent because that applies the resource font the bold
			// font is based on.
			_boldFont = new Font(Font, FontStyle.Bold);
		}

		/// <summary> Constructs a dialog for package management. </summary>
		/// 
		public PackageManagerDialog(bool storeConntrolVisiblity, InstallationMode mode)
			: this()
		{
			_storeConntrolVisiblity = storeConntrolVisiblity;
			_mode = mode;
		}

		/// <summary> Constructs a dialog for package management. </summary>
		/// 
		public PackageManagerDialog(InstallationMode mode)
			: this()
		{
			_mode = mode;
		}

		/// <summary> Initialize the dialog with a maintenance UI. </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Built here, not in a constructor, because the chained constructors set _mode and the
			// visibility only after this() has run InitializeComponent.
			_maintainControl = new PackageManagerControl(_mode);
			_maintainControl.SetStoreControlVisibility(_storeConntrolVisiblity);
			// With the store control hidden, an engine that supports IPackageEngine3 is told to
			// stop searching for updates automatically.
			if (Common.PackageEngine is IPackageEngine3 && !_storeConntrolVisiblity)
			{
				((IPackageEngine3)Common.PackageEngine).AutomaticUpdateSearch(false);
			}
			_maintainControl.Dock = DockStyle.Fill;
			_maintainControl.Visible = true;
			_panel.Controls.Add(_maintainControl);
			Activate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(_boldFont != null)
				{
					_boldFont.Dispose();
					_boldFont = null;
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackageManagerDialog));
			this._panel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// _panel
			// 
			resources.ApplyResources(this._panel, "_panel");
			this._panel.Name = "_panel";
			// 
			// PackageManagerDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this._panel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PackageManagerDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
