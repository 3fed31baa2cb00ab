using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
	partial class IECTimeInput
	{
		/// <summary>
		/// Required designer variable
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IECTimeInput));
			this._cbUnit = new System.Windows.Forms.ComboBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this._tbTime = new System.Windows.Forms.TextBox();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// _cbUnit
			// 
			this._cbUnit.AccessibleDescription = null;
			this._cbUnit.AccessibleName = null;
			resources.ApplyResources(this._cbUnit, "_cbUnit");
			this._cbUnit.BackgroundImage = null;
			this._cbUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.errorProvider1.SetError(this._cbUnit, resources.GetString("_cbUnit.Error"));
			this._cbUnit.Font = null;
			this.errorProvider1.SetIconAlignment(this._cbUnit, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_cbUnit.IconAlignment"))));
			this.errorProvider1.SetIconPadding(this._cbUnit, ((int)(resources.GetObject("_cbUnit.IconPadding"))));
			this._cbUnit.Name = "_cbUnit";
			this._cbUnit.SelectedIndexChanged += new System.EventHandler(this.OnCbUnitSelectionChanged);
			this._cbUnit.TextChanged += new System.EventHandler(this.OnCbUnitSelectionChanged);
			// 
			// panel1
			// 
			this.panel1.AccessibleDescription = null;
			this.panel1.AccessibleName = null;
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackgroundImage = null;
			this.errorProvider1.SetError(this.panel1, resources.GetString("panel1.Error"));
			this.panel1.Font = null;
			this.errorProvider1.SetIconAlignment(this.panel1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("panel1.IconAlignment"))));
			this.errorProvider1.SetIconPadding(this.panel1, ((int)(resources.GetObject("panel1.IconPadding"))));
			// 
			// _tbTime
			// 
			this._tbTime.AccessibleDescription = null;
			this._tbTime.AccessibleName = null;
			resources.ApplyResources(this._tbTime, "_tbTime");
			this._tbTime.BackgroundImage = null;
			this.errorProvider1.SetError(this._tbTime, resources.GetString("_tbTime.Error"));
			this._tbTime.Font = null;
			this.errorProvider1.SetIconAlignment(this._tbTime, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_tbTime.IconAlignment"))));
			this.errorProvider1.SetIconPadding(this._tbTime, ((int)(resources.GetObject("_tbTime.IconPadding"))));
			this._tbTime.TextChanged += new System.EventHandler(this.OnTbTimeTextChanged);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			resources.ApplyResources(this.errorProvider1, "errorProvider1");
			// 
			// IECTimeInput
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._tbTime);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this._cbUnit);
			this.errorProvider1.SetError(this, resources.GetString("$this.Error"));
			this.Font = null;
			this.errorProvider1.SetIconAlignment(this, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("$this.IconAlignment"))));
			this.errorProvider1.SetIconPadding(this, ((int)(resources.GetObject("$this.IconPadding"))));
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ComboBox _cbUnit;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox _tbTime;
		private System.Windows.Forms.ErrorProvider errorProvider1;
	}
}
