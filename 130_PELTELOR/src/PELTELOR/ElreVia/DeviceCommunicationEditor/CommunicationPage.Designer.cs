using PELTELOR.ElreVia.Controls.Controls;
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	partial class CommunicationPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommunicationPage));
			this.label1 = new System.Windows.Forms.Label();
			this._networkPathComboBox = new PELTELOR.ElreVia.Controls.Controls.AutoCompleteComboBox();
			this._setActivePathButton = new System.Windows.Forms.Button();
			this._addGatewayButton = new System.Windows.Forms.Button();
			this._addDeviceButton = new System.Windows.Forms.Button();
			this._scanNetworkButton = new System.Windows.Forms.Button();
			this._networkImageList = new System.Windows.Forms.ImageList(this.components);
			this._updateTimer = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this._storeNetworkPathLocallyCheckBox = new System.Windows.Forms.CheckBox();
			this._secureOnlineModeCheckBox = new System.Windows.Forms.CheckBox();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this._networkPathTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._networkPathRichTextBox = new System.Windows.Forms.RichTextBox();
			this._lbFilter = new System.Windows.Forms.Label();
			this._cbFilterType = new System.Windows.Forms.ComboBox();
			this._cbSortingOrder = new System.Windows.Forms.ComboBox();
			this._lbSorting = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _networkPathComboBox
			// 
			resources.ApplyResources(this._networkPathComboBox, "_networkPathComboBox");
			this._networkPathComboBox.Name = "_networkPathComboBox";
			this._networkPathComboBox.AcceptEdit += new System.EventHandler(this._networkPathComboBox_AcceptEdit);
			this._networkPathComboBox.CancelEdit += new System.EventHandler(this._networkPathComboBox_CancelEdit);
			this._networkPathComboBox.SelectionChangeCommitted += new System.EventHandler(this._networkPathComboBox_SelectionChangeCommitted);
			// 
			// _setActivePathButton
			// 
			resources.ApplyResources(this._setActivePathButton, "_setActivePathButton");
			this._setActivePathButton.Name = "_setActivePathButton";
			this._setActivePathButton.Click += new System.EventHandler(this._setActivePathButton_Click);
			// 
			// _addGatewayButton
			// 
			resources.ApplyResources(this._addGatewayButton, "_addGatewayButton");
			this._addGatewayButton.Name = "_addGatewayButton";
			this._addGatewayButton.Click += new System.EventHandler(this._addGatewayButton_Click);
			// 
			// _addDeviceButton
			// 
			resources.ApplyResources(this._addDeviceButton, "_addDeviceButton");
			this._addDeviceButton.Name = "_addDeviceButton";
			this._addDeviceButton.Click += new System.EventHandler(this._addDeviceButton_Click);
			// 
			// _scanNetworkButton
			// 
			resources.ApplyResources(this._scanNetworkButton, "_scanNetworkButton");
			this._scanNetworkButton.Name = "_scanNetworkButton";
			this._scanNetworkButton.Click += new System.EventHandler(this._scanNetworkButton_Click);
			// 
			// _networkImageList
			// 
			this._networkImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_networkImageList.ImageStream")));
			this._networkImageList.TransparentColor = System.Drawing.Color.Transparent;
			this._networkImageList.Images.SetKeyName(0, "DeviceCorrectTarget.bmp");
			this._networkImageList.Images.SetKeyName(1, "DeviceWrongTarget.bmp");
			this._networkImageList.Images.SetKeyName(2, "Router.bmp");
			this._networkImageList.Images.SetKeyName(3, "");
			this._networkImageList.Images.SetKeyName(4, "");
			this._networkImageList.Images.SetKeyName(5, "");
			this._networkImageList.Images.SetKeyName(6, "DeviceTcpCorrectTarget.bmp");
			this._networkImageList.Images.SetKeyName(7, "DeviceTcpWrongTarget.bmp");
			// 
			// _updateTimer
			// 
			this._updateTimer.Enabled = true;
			this._updateTimer.Interval = 200;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this._storeNetworkPathLocallyCheckBox);
			this.panel1.Controls.Add(this._secureOnlineModeCheckBox);
			this.panel1.Name = "panel1";
			// 
			// _storeNetworkPathLocallyCheckBox
			// 
			resources.ApplyResources(this._storeNetworkPathLocallyCheckBox, "_storeNetworkPathLocallyCheckBox");
			this._storeNetworkPathLocallyCheckBox.Name = "_storeNetworkPathLocallyCheckBox";
			this._storeNetworkPathLocallyCheckBox.UseVisualStyleBackColor = true;
			this._storeNetworkPathLocallyCheckBox.CheckedChanged += new System.EventHandler(this._storeNetworkPathLocallyCheckBox_CheckedChanged);
			// 
			// _secureOnlineModeCheckBox
			// 
			resources.ApplyResources(this._secureOnlineModeCheckBox, "_secureOnlineModeCheckBox");
			this._secureOnlineModeCheckBox.Name = "_secureOnlineModeCheckBox";
			this._secureOnlineModeCheckBox.UseVisualStyleBackColor = true;
			this._secureOnlineModeCheckBox.CheckedChanged += new System.EventHandler(this._secureOnlineModeCheckBox_CheckedChanged);
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this._networkPathTreeTableView);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this._networkPathRichTextBox);
			this.splitContainer1.TabStop = false;
			// 
			// _networkPathTreeTableView
			// 
			this._networkPathTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._networkPathTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._networkPathTreeTableView, "_networkPathTreeTableView");
			this._networkPathTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._networkPathTreeTableView.ForceFocusOnClick = false;
			this._networkPathTreeTableView.GridLines = false;
			this._networkPathTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._networkPathTreeTableView.HideSelection = false;
			this._networkPathTreeTableView.ImmediateEdit = false;
			this._networkPathTreeTableView.Indent = 20;
			this._networkPathTreeTableView.KeepColumnWidthsAdjusted = true;
			this._networkPathTreeTableView.Model = null;
			this._networkPathTreeTableView.MultiSelect = false;
			this._networkPathTreeTableView.Name = "_networkPathTreeTableView";
			this._networkPathTreeTableView.NoSearchStrings = false;
			this._networkPathTreeTableView.OpenEditOnDblClk = false;
			this._networkPathTreeTableView.ReadOnly = false;
			this._networkPathTreeTableView.Scrollable = true;
			this._networkPathTreeTableView.ShowLines = true;
			this._networkPathTreeTableView.ShowPlusMinus = true;
			this._networkPathTreeTableView.ShowRootLines = true;
			this._networkPathTreeTableView.ToggleOnDblClk = false;
			this._networkPathTreeTableView.SelectionChanged += new System.EventHandler(this._networkPathTreeTableView_SelectionChanged);
			this._networkPathTreeTableView.DoubleClick += new System.EventHandler(this._networkPathTreeTableView_DoubleClick);
			this._networkPathTreeTableView.MouseUp += new System.Windows.Forms.MouseEventHandler(this._networkPathTreeTableView_MouseUp);
			// 
			// _networkPathRichTextBox
			// 
			resources.ApplyResources(this._networkPathRichTextBox, "_networkPathRichTextBox");
			this._networkPathRichTextBox.Name = "_networkPathRichTextBox";
			this._networkPathRichTextBox.ReadOnly = true;
			this._networkPathRichTextBox.TabStop = false;
			// 
			// _lbFilter
			// 
			resources.ApplyResources(this._lbFilter, "_lbFilter");
			this._lbFilter.Name = "_lbFilter";
			// 
			// _cbFilterType
			// 
			resources.ApplyResources(this._cbFilterType, "_cbFilterType");
			this._cbFilterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbFilterType.FormattingEnabled = true;
			this._cbFilterType.Items.AddRange(new object[] {
            resources.GetString("_cbFilterType.Items"),
            resources.GetString("_cbFilterType.Items1")});
			this._cbFilterType.Name = "_cbFilterType";
			this._cbFilterType.SelectedIndexChanged += new System.EventHandler(this._cbFilterType_SelectedIndexChanged);
			// 
			// _cbSortingOrder
			// 
			resources.ApplyResources(this._cbSortingOrder, "_cbSortingOrder");
			this._cbSortingOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbSortingOrder.FormattingEnabled = true;
			this._cbSortingOrder.Items.AddRange(new object[] {
            resources.GetString("_cbSortingOrder.Items"),
            resources.GetString("_cbSortingOrder.Items1")});
			this._cbSortingOrder.Name = "_cbSortingOrder";
			this._cbSortingOrder.SelectedIndexChanged += new System.EventHandler(this._cbSortingOrder_SelectedIndexChanged);
			// 
			// _lbSorting
			// 
			resources.ApplyResources(this._lbSorting, "_lbSorting");
			this._lbSorting.Name = "_lbSorting";
			// 
			// CommunicationPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._cbSortingOrder);
			this.Controls.Add(this._cbFilterType);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this._scanNetworkButton);
			this.Controls.Add(this._addDeviceButton);
			this.Controls.Add(this._addGatewayButton);
			this.Controls.Add(this._setActivePathButton);
			this.Controls.Add(this._networkPathComboBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._lbSorting);
			this.Controls.Add(this._lbFilter);
			this.Name = "CommunicationPage";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region Private Fields
		private System.Windows.Forms.Label label1;
		private AutoCompleteComboBox _networkPathComboBox;
		private System.Windows.Forms.ImageList _networkImageList;
		private System.Windows.Forms.Timer _updateTimer;
		private System.Windows.Forms.Button _setActivePathButton;
		private System.Windows.Forms.Button _addGatewayButton;
		private System.Windows.Forms.Button _addDeviceButton;
		private System.Windows.Forms.Button _scanNetworkButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox _storeNetworkPathLocallyCheckBox;
		private System.Windows.Forms.CheckBox _secureOnlineModeCheckBox;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private TreeTableView _networkPathTreeTableView;
		private System.Windows.Forms.RichTextBox _networkPathRichTextBox;
		private System.Windows.Forms.Label _lbFilter;
		private System.Windows.Forms.ComboBox _cbFilterType;
		private System.Windows.Forms.ComboBox _cbSortingOrder;
		private System.Windows.Forms.Label _lbSorting;
		#endregion
	}
}
