using System;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectCommands.MultipleSelectionDialog
{
#pragma warning disable 0108	// Missing keyword 'new' in declaration because the base class' field still exists and is not overwritten.
	partial class MultipleSelectionDialog
	{
		#region Private fields
		private Button					_btnOk;
		private Button					_btnCancel;
		private Label					_labelAvailable;
		private IconListBox				_lbSelectedItems;
		private Button					_btnAdd;
		private Button					_btnRemove;
		private Label					_labelSelected;
		private Button					_btnAddAll;
		private Button					_btnRemoveAll;
		private IconListBox				_lbAvailableItems;
		private CheckBox				_cbAll;
		private GroupBox				_divider;

		#endregion Private fields

		/// <summary>
		/// Creates and initializes the controls of the dialog
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultipleSelectionDialog));
			this._btnOk = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._labelAvailable = new System.Windows.Forms.Label();
			this._btnAdd = new System.Windows.Forms.Button();
			this._btnRemove = new System.Windows.Forms.Button();
			this._labelSelected = new System.Windows.Forms.Label();
			this._btnAddAll = new System.Windows.Forms.Button();
			this._btnRemoveAll = new System.Windows.Forms.Button();
			this._lbAvailableItems = new PELTELOR.ElreVia.Controls.Controls.IconListBox();
			this._lbSelectedItems = new PELTELOR.ElreVia.Controls.Controls.IconListBox();
			this._divider = new System.Windows.Forms.GroupBox();
			this._cbAll = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// _btnOk
			// 
			this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._btnOk, "_btnOk");
			this._btnOk.Name = "_btnOk";
			this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._btnCancel, "_btnCancel");
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _divider
			// 
			this._divider.AccessibleDescription = null;
			this._divider.AccessibleName = null;
			resources.ApplyResources(this._divider, "_divider");
			this._divider.BackgroundImage = null;
			this._divider.Font = null;
			this._divider.Name = "_divider";
			this._divider.TabStop = false;
			// 
			// _labelAvailable
			// 
			resources.ApplyResources(this._labelAvailable, "_labelAvailable");
			this._labelAvailable.Name = "_labelAvailable";
			// 
			// _btnAdd
			// 
			resources.ApplyResources(this._btnAdd, "_btnAdd");
			this._btnAdd.Name = "_btnAdd";
			this._btnAdd.Click += new System.EventHandler(this._btnAdd_Click);
			// 
			// _btnRemove
			// 
			resources.ApplyResources(this._btnRemove, "_btnRemove");
			this._btnRemove.Name = "_btnRemove";
			this._btnRemove.Click += new System.EventHandler(this._btnRemove_Click);
			// 
			// _labelSelected
			// 
			resources.ApplyResources(this._labelSelected, "_labelSelected");
			this._labelSelected.Name = "_labelSelected";
			// 
			// _btnAddAll
			// 
			resources.ApplyResources(this._btnAddAll, "_btnAddAll");
			this._btnAddAll.Name = "_btnAddAll";
			this._btnAddAll.Click += new System.EventHandler(this._btnAddAll_Click);
			// 
			// _btnRemoveAll
			// 
			resources.ApplyResources(this._btnRemoveAll, "_btnRemoveAll");
			this._btnRemoveAll.Name = "_btnRemoveAll";
			this._btnRemoveAll.Click += new System.EventHandler(this._btnRemoveAll_Click);
			// 
			// _lbAvailableItems
			// 
			this._lbAvailableItems.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this._lbAvailableItems.FixedItemHeight = 16;
			resources.ApplyResources(this._lbAvailableItems, "_lbAvailableItems");
			this._lbAvailableItems.Name = "_lbAvailableItems";
			this._lbAvailableItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._lbAvailableItems.SelectedIndexChanged += new System.EventHandler(this._lbAvailableItems_SelectedIndexChanged);
			this._lbAvailableItems.DoubleClick += new System.EventHandler(this._lbAvailableItems_DoubleClick);
			// 
			// _lbSelectedItems
			// 
			this._lbSelectedItems.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this._lbSelectedItems.FixedItemHeight = 16;
			resources.ApplyResources(this._lbSelectedItems, "_lbSelectedItems");
			this._lbSelectedItems.Name = "_lbSelectedItems";
			this._lbSelectedItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._lbSelectedItems.SelectedIndexChanged += new System.EventHandler(this._lbSelectedItems_SelectedIndexChanged);
			this._lbSelectedItems.DoubleClick += new System.EventHandler(this._lbSelectedItems_DoubleClick);
			// 
			// _cbAll
			// 
			resources.ApplyResources(this._cbAll, "_cbAll");
			this._cbAll.Checked = true;
			this._cbAll.CheckState = System.Windows.Forms.CheckState.Checked;
			this._cbAll.Name = "_cbAll";
			this._cbAll.UseVisualStyleBackColor = true;
			this._cbAll.CheckedChanged += new System.EventHandler(this._cbAll_CheckedChanged);
			// 
			// MultipleSelectionDialog
			// 
			this.AcceptButton = this._btnOk;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._btnCancel;
			this.Controls.Add(this._btnRemoveAll);
			this.Controls.Add(this._btnAddAll);
			this.Controls.Add(this._btnAdd);
			this.Controls.Add(this._labelAvailable);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnOk);
			this.Controls.Add(this._lbAvailableItems);
			this.Controls.Add(this._lbSelectedItems);
			this.Controls.Add(this._btnRemove);
			this.Controls.Add(this._labelSelected);
			this.Controls.Add(this._cbAll);
			this.Controls.Add(this._divider);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MultipleSelectionDialog";
			this.MinimumSize = new System.Drawing.Size(390, 270);
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
	}
#pragma warning restore 0108	// Missing keyword 'new' in declaration because the base class' field still exists and is not overwritten.
}
