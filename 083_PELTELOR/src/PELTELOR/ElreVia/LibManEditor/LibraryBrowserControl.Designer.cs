namespace PELTELOR.ElreVia.LibManEditor
{
	partial class LibraryBrowserControl
	{
		private		System.ComponentModel.IContainer				components;
		private		System.Windows.Forms.ComboBox					_companyComboBox;
		private		PELTELOR.ElreVia.Controls.Controls.TreeTableView		_libraryView;
		private		System.Windows.Forms.CheckBox					_groupByCategoryCheckBox;
		private		System.Windows.Forms.Timer						_timer;
		private		System.Windows.Forms.CheckBox					_expertModeCheckBox;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label label1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryBrowserControl));
			this._companyComboBox = new System.Windows.Forms.ComboBox();
			this._libraryView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._groupByCategoryCheckBox = new System.Windows.Forms.CheckBox();
			this._timer = new System.Windows.Forms.Timer(this.components);
			this._expertModeCheckBox = new System.Windows.Forms.CheckBox();
			label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _companyComboBox
			// 
			resources.ApplyResources(this._companyComboBox, "_companyComboBox");
			this._companyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._companyComboBox.FormattingEnabled = true;
			this._companyComboBox.Name = "_companyComboBox";
			this._companyComboBox.SelectedIndexChanged += new System.EventHandler(this._companyComboBox_SelectedIndexChanged);
			// 
			// _libraryView
			// 
			resources.ApplyResources(this._libraryView, "_libraryView");
			this._libraryView.BackColor = System.Drawing.SystemColors.Window;
			this._libraryView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._libraryView.DoNotShrinkColumnsAutomatically = true;
			this._libraryView.GridLines = false;
			this._libraryView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._libraryView.HideSelection = false;
			this._libraryView.ImmediateEdit = false;
			this._libraryView.Indent = 20;
			this._libraryView.KeepColumnWidthsAdjusted = true;
			this._libraryView.Model = null;
			this._libraryView.MultiSelect = true;
			this._libraryView.Name = "_libraryView";
			this._libraryView.OpenEditOnDblClk = false;
			this._libraryView.ReadOnly = false;
			this._libraryView.Scrollable = true;
			this._libraryView.ShowLines = true;
			this._libraryView.ShowPlusMinus = true;
			this._libraryView.ShowRootLines = true;
			this._libraryView.SelectionChanged += new System.EventHandler(this._libraryView_SelectionChanged);
			this._libraryView.DoubleClick += new System.EventHandler(this._libraryView_DoubleClick);
			// 
			// _groupByCategoryCheckBox
			// 
			resources.ApplyResources(this._groupByCategoryCheckBox, "_groupByCategoryCheckBox");
			this._groupByCategoryCheckBox.Name = "_groupByCategoryCheckBox";
			this._groupByCategoryCheckBox.UseVisualStyleBackColor = true;
			this._groupByCategoryCheckBox.CheckedChanged += new System.EventHandler(this._groupByCategoryCheckBox_CheckedChanged);
			// 
			// _timer
			// 
			this._timer.Enabled = true;
			this._timer.Interval = 250;
			this._timer.Tick += new System.EventHandler(this._timer_Tick);
			// 
			// _expertModeCheckBox
			// 
			resources.ApplyResources(this._expertModeCheckBox, "_expertModeCheckBox");
			this._expertModeCheckBox.Name = "_expertModeCheckBox";
			this._expertModeCheckBox.UseVisualStyleBackColor = true;
			this._expertModeCheckBox.CheckedChanged += new System.EventHandler(this._expertModeCheckBox_CheckedChanged);
			// 
			// LibraryBrowserControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._expertModeCheckBox);
			this.Controls.Add(this._groupByCategoryCheckBox);
			this.Controls.Add(this._libraryView);
			this.Controls.Add(label1);
			this.Controls.Add(this._companyComboBox);
			this.Name = "LibraryBrowserControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
