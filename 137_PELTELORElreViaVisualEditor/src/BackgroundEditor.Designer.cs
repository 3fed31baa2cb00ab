namespace PELTELOR.ElreVia.VisualEditor
{
	partial class BackgroundEditor
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.TextBox textBoxBitmap;
		private System.Windows.Forms.Button _btnOk;
		private System.Windows.Forms.Button _btnCancel;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker colorPicker;
		private System.Windows.Forms.CheckBox _cbBitmap;
		private System.Windows.Forms.CheckBox _cbColor;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackgroundEditor));
			this.textBoxBitmap = new System.Windows.Forms.TextBox();
			this._btnOk = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this.colorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
			this._cbBitmap = new System.Windows.Forms.CheckBox();
			this._cbColor = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// textBoxBitmap
			// 
			resources.ApplyResources(this.textBoxBitmap, "textBoxBitmap");
			this.textBoxBitmap.Name = "textBoxBitmap";
			// 
			// _btnOk
			// 
			this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._btnOk, "_btnOk");
			this._btnOk.Name = "_btnOk";
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._btnCancel, "_btnCancel");
			this._btnCancel.Name = "_btnCancel";
			// 
			// colorPicker
			// 
			this.colorPicker.Color = System.Drawing.Color.Black;
			resources.ApplyResources(this.colorPicker, "colorPicker");
			this.colorPicker.Name = "colorPicker";
			// 
			// _cbBitmap
			// 
			resources.ApplyResources(this._cbBitmap, "_cbBitmap");
			this._cbBitmap.Name = "_cbBitmap";
			this._cbBitmap.UseVisualStyleBackColor = true;
			this._cbBitmap.CheckedChanged += new System.EventHandler(this._cbBitmap_CheckedChanged);
			// 
			// _cbColor
			// 
			resources.ApplyResources(this._cbColor, "_cbColor");
			this._cbColor.Name = "_cbColor";
			this._cbColor.UseVisualStyleBackColor = true;
			this._cbColor.CheckedChanged += new System.EventHandler(this._cbColor_CheckedChanged);
			// 
			// BackgroundEditor
			// 
			this.AcceptButton = this._btnOk;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._btnCancel;
			this.Controls.Add(this._cbColor);
			this.Controls.Add(this._cbBitmap);
			this.Controls.Add(this.colorPicker);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnOk);
			this.Controls.Add(this.textBoxBitmap);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BackgroundEditor";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
